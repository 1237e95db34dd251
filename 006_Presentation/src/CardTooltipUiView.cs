using UnityEngine;

/// <summary>
/// Screen-space card tooltip for menus, shown at a UI cell.
/// </summary>
public class CardTooltipUiView : MonoBehaviour
{
    [SerializeField] private CardTooltipPanel panel;

    private void Awake()
    {
        panel.gameObject.SetActive(false);
    }

    public void Show(string title, string description, RarityTier rarity, bool isBeast, Vector3 worldPosition)
    {
        panel.gameObject.SetActive(true);
        panel.transform.position = worldPosition;
        panel.Initialize(title, description, rarity, isBeast);
    }

    public void Hide()
    {
        panel.gameObject.SetActive(false);
    }
}
