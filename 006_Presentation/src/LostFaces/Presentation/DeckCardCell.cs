/*
 * Fills one deck list row with a card definition's name, base cost as text and artwork; nothing is
 * kept, so a reused row is simply overwritten.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LostFaces.Presentation
{
    public class DeckCardCell : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private TextMeshProUGUI costText;
        [SerializeField] private Image artworkImage;

        public void Initialize(CardDefinition instance)
        {
            nameText.text = instance.DisplayName;
            costText.text = instance.BaseCost.ToString();
            artworkImage.sprite = instance.Artwork;
        }
    }
}
