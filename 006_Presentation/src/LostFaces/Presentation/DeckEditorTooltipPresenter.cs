/*
 * Turns deck-editor hover events into showing and hiding the shared UI tooltip at the hovered
 * cell's position.
 */
using System;
using R3;
using Norvatia.DI;

namespace LostFaces.Presentation
{
    /// <summary>
    /// Shows the card tooltip while a deck-editor cell is hovered, as the pre-level popup does.
    /// </summary>
    public class DeckEditorTooltipPresenter : IDisposable
    {
        [Inject] private DeckEditorPopup _popup;
        [Inject] private CardTooltipUiView _tooltip;

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        [Inject]
        public void Initialize()
        {
            _popup.OnCardHovered.Subscribe(x =>
            {
                // A card with a null or empty description hides the tooltip instead of showing an
                // empty one. Otherwise the Beast tribe sets the tooltip's beast flag.
                if (string.IsNullOrEmpty(x.definition.Description)) _tooltip.Hide();
                else _tooltip.Show(x.definition.DisplayName, x.definition.Description, x.definition.Rarity,
                    x.definition.Tribe == CardTribe.Beast, x.position);
            }).AddTo(_disposables);
            // Rebuilding a cell list and closing the popup also send this event, so the tooltip
            // hides then too.
            _popup.OnCardUnhovered.Subscribe(_ => _tooltip.Hide()).AddTo(_disposables);
        }

        public void Dispose() => _disposables.Dispose();
    }
}
