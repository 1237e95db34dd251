using R3;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LostFaces.Presentation
{
    /// <summary>
    /// One card of a palette: name, cost and artwork, with the hover and click of its button.
    /// </summary>
    public class CardPaletteCell : MonoBehaviour
    {
        [SerializeField] private CustomButton button;
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private TextMeshProUGUI costText;
        [SerializeField] private Image artworkImage;

        public Observable<Unit> OnPointerEnter => button.OnPointerEnterObservable;
        public Observable<Unit> OnPointerExit => button.OnPointerExitObservable;
        public Observable<Unit> OnClicked => button.OnClickObservable;

        public void Bind(CardDefinition card)
        {
            nameText.text = card.DisplayName;
            costText.text = card.BaseCost.ToString();
            artworkImage.sprite = card.Artwork;
        }
    }
}
