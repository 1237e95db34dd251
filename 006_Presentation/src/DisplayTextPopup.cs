/*
 * Fills a popup's title, body and two optional buttons, hiding each text or button whose string is
 * null or empty, and then opens it. Button clicks are exposed as observables; the background one
 * fires on pointer down rather than on click.
 */
using R3;
using TMPro;
using UnityEngine;

public class DisplayTextPopup : PopupExtension
{
    [SerializeField]
    private TextMeshProUGUI titleText;
    [SerializeField]
    private TextMeshProUGUI contentText;

    [SerializeField]
    private TextMeshProUGUI leftButtonText;
    [SerializeField]
    private TextMeshProUGUI rightButtonText;

    [SerializeField]
    private CustomButton leftButton;
    [SerializeField]
    private CustomButton rightButton;
    [SerializeField]
    private CustomButton backgroundButton;

    public Observable<Unit> OnLeftClicked => leftButton.OnClickObservable;
    public Observable<Unit> OnRightClicked => rightButton.OnClickObservable;
    public Observable<Unit> OnBackgroundClicked => backgroundButton.OnPointerDownObservable;

    public void Show(string title, string content, string leftText = null, string rightText = null)
    {
        titleText.text = title;
        titleText.gameObject.SetActive(!string.IsNullOrEmpty(title));

        contentText.text = content;
        contentText.gameObject.SetActive(!string.IsNullOrEmpty(content));

        // The labels are assigned even when empty; hiding the buttons themselves keeps empty
        // labels out of view.
        leftButtonText.text = leftText;
        rightButtonText.text = rightText;

        leftButton.gameObject.SetActive(!string.IsNullOrEmpty(leftText));
        rightButton.gameObject.SetActive(!string.IsNullOrEmpty(rightText));

        Open();
    }
}
