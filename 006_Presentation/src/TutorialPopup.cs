/*
 * A popup that sets its text before opening through the base Open. Its continue button's clicks
 * are exposed as an observable.
 */
using R3;
using TMPro;
using UnityEngine;

public class TutorialPopup : PopupExtension
{
    public Observable<Unit> OnContinue => continueButton.OnClickObservable;

    [SerializeField] TextMeshProUGUI contentText;
    [SerializeField] CustomButton continueButton;

    public void Show(string content)
    {
        contentText.text = content;
        Open();
    }
    
}
