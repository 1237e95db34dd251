/*
 * Draws one card on the board. Bind sets the portrait once and then calls Refresh, which can also
 * run alone later to rewrite the health number and tint it with the wounded colour while the
 * card's health state is negative. SetVisible only toggles the root object.
 */
using UnityEngine;

namespace LostFaces.Presentation
{
  // The board's visual of one creature: its portrait and health. Pure
  // presentation.
  public sealed class BoardToken : MonoBehaviour
  {
    [SerializeField] private GameObject root;
    [SerializeField] private SpriteRenderer portrait;
    [SerializeField] private TMPro.TextMeshPro healthText;

    [Header("Colors")]
    [SerializeField] private Color normalColor = Color.white;
    [SerializeField] private Color woundedColor = Color.red;

    public void Bind(CardInstance card)
    {
      if (card == null)
        return;

      portrait.sprite = card.Definition.Artwork;
      Refresh(card);
    }

    // Redraws the values that change after placement.
    public void Refresh(CardInstance card)
    {
      // A null card leaves the token showing whatever it last displayed.
      if (card == null)
        return;

      healthText.text = card.Health.ToString();
      healthText.color = card.GetHealthState() == CardStatState.Negative ? woundedColor : normalColor;
    }

    public void SetVisible(bool visible)
    {
      root.SetActive(visible);
    }
  }
}
