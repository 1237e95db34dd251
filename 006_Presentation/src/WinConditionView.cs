using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Progress of the level's win condition, e.g. fragments collected out of the total.
/// </summary>
public class WinConditionView : MonoBehaviour
{
    [SerializeField] private GameObject root;
    [SerializeField] private TextMeshProUGUI progressText;
    [SerializeField] private Image progressFill;

    public void Render(bool visible, int done, int total)
    {
        root.SetActive(visible);
        if (!visible) return;
        done = Mathf.Min(done, total);
        progressText.text = $"{done}/{total}";
        progressFill.fillAmount = (float)done / total;
    }
}
