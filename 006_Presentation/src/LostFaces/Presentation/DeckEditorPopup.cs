using System.Collections.Generic;
using R3;
using UnityEngine;

namespace LostFaces.Presentation
{
    /// <summary>
    /// The deck editor: a palette of the cards on offer and the deck's cards, each a clickable cell
    /// whose hover is forwarded with its position for tooltips.
    /// </summary>
    public class DeckEditorPopup : PopupExtension
    {
        [SerializeField] private RectTransform paletteRoot;
        [SerializeField] private RectTransform deckRoot;
        [SerializeField] private CardPaletteCell cellPrefab;
        [SerializeField] private CustomButton closeButton;

        public Observable<Unit> OnCloseClicked => closeButton.OnClickObservable;
        public Observable<int> OnPaletteCardClicked => _onPaletteCardClicked;
        public Observable<int> OnDeckCardClicked => _onDeckCardClicked;
        public Observable<(CardDefinition definition, Vector3 position)> OnCardHovered => _onCardHovered;
        public Observable<Unit> OnCardUnhovered => _onCardUnhovered;

        private readonly List<CardPaletteCell> _paletteCells = new List<CardPaletteCell>();
        private readonly List<CardPaletteCell> _deckCells = new List<CardPaletteCell>();
        private readonly Subject<int> _onPaletteCardClicked = new Subject<int>();
        private readonly Subject<int> _onDeckCardClicked = new Subject<int>();
        private readonly Subject<(CardDefinition, Vector3)> _onCardHovered = new Subject<(CardDefinition, Vector3)>();
        private readonly Subject<Unit> _onCardUnhovered = new Subject<Unit>();

        public void ShowPalette(IReadOnlyList<CardDefinition> cards) => Fill(_paletteCells, paletteRoot, cards, _onPaletteCardClicked);
        public void ShowDeck(IReadOnlyList<CardDefinition> cards) => Fill(_deckCells, deckRoot, cards, _onDeckCardClicked);

        private void Fill(List<CardPaletteCell> cells, RectTransform root, IReadOnlyList<CardDefinition> cards, Subject<int> onClicked)
        {
            // A rebuilt list loses the hovered cell without an exit, so the tooltip is hidden here.
            _onCardUnhovered.OnNext(Unit.Default);
            foreach (var c in cells)
                if (c != null) Destroy(c.gameObject);
            cells.Clear();

            for (var i = 0; i < cards.Count; i++)
            {
                var cell = Instantiate(cellPrefab, root);
                // "deckRoot 3" is the deck's third card, so equal cards of the two lists can be told apart.
                cell.name = $"{root.name} {i + 1}";
                cell.Bind(cards[i]);
                var index = i;
                var definition = cards[i];
                cell.OnClicked.Subscribe(_ => onClicked.OnNext(index)).AddTo(cell);
                cell.OnPointerEnter.Subscribe(_ => _onCardHovered.OnNext((definition, cell.transform.position))).AddTo(cell);
                cell.OnPointerExit.Subscribe(_ => _onCardUnhovered.OnNext(Unit.Default)).AddTo(cell);
                cells.Add(cell);
            }
        }

        public override void Close()
        {
            _onCardUnhovered.OnNext(Unit.Default);
            base.Close();
        }
    }
}
