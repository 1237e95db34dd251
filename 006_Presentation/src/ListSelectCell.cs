/*
 * Shows one list item as a button row with an optional checkmark, highlight and delete button, and
 * passes on its clicks.
 */
using R3;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ListSelectCell : MonoBehaviour
{
    [SerializeField] private CustomButton button;
    [SerializeField] private CustomButton deleteButton;
    [SerializeField] private TextMeshProUGUI labelText;
    [SerializeField] private GameObject checkmark;
    [SerializeField] private GameObject highlight;
    [SerializeField] private GameObject lockedBackground;

    public string Id { get; private set; }
    public Observable<Unit> OnClicked => button.OnClickObservable;
    public Observable<Unit> OnDeleteClicked => deleteButton.OnClickObservable;

    public void Bind(ListPopupItem item)
    {
        Id = item.Id;
        // A disabled item hides its label behind "?", shows the locked background and turns off
        // its button.
        labelText.text = item.Enabled ? item.Label : "?";
        button.Enabled = item.Enabled;
        lockedBackground.SetActive(!item.Enabled);
        // The checkmark and highlight may be left unassigned, and are skipped in that case.
        if (checkmark != null)
        {
            checkmark.SetActive(item.Marked);
        }

        if (highlight != null)
        {
            highlight.SetActive(item.Highlighted);
        }

        deleteButton.gameObject.SetActive(item.Deletable);
    }
}
