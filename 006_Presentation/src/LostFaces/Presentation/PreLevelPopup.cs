/*
 * Popup that shows a level's title and a row of card cells, turning pointer enter and exit on
 * those cells into hover and unhover streams for a presenter. Populate replaces all cells each
 * time it is called. Close first emits an unhover so that any tooltip tied to a hover is
 * dismissed.
 */
using System;
using System.Collections.Generic;
using R3;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LostFaces.Presentation
{
    public class PreLevelPopup : PopupExtension
    {
        [SerializeField] private RectTransform cardsRoot;
        [SerializeField] private CardPaletteCell cellPrefab;
        [SerializeField] private TextMeshProUGUI titleText;
        [SerializeField] private CustomButton playButton;
        [SerializeField] private CustomButton closeButton;

        public Observable<Unit> OnPlayClicked => playButton.OnClickObservable;
        public Observable<Unit> OnCloseClicked => closeButton.OnClickObservable;

        public Observable<(CardDefinition definition, Vector3 position)> OnCardHovered => _onCardHovered;
        public Observable<Unit> OnCardUnhovered => _onCardUnhovered;
        
        private readonly List<CardPaletteCell> _cells = new List<CardPaletteCell>();

        private readonly Subject<(CardDefinition, Vector3)> _onCardHovered = new Subject<(CardDefinition, Vector3)>();

        private readonly Subject<Unit> _onCardUnhovered = new Subject<Unit>();
        
        public void Populate(LevelDefinition level, IReadOnlyList<CardDefinition> cards)
        {
            titleText.text = level.DisplayName;

            // Old cells are destroyed rather than reused; the null check skips cells Unity has
            // already destroyed.
            foreach (var c in _cells)
                if (c != null) Destroy(c.gameObject);
            _cells.Clear();

            foreach (var card in cards)
            {
                var cell = Instantiate(cellPrefab, cardsRoot);
                cell.Bind(card);
                var definition = card;
                
                // The position is read when the pointer enters, not when the cell is made;
                // AddTo(cell) ends both subscriptions when the cell is destroyed.
                cell.OnPointerEnter.Subscribe(_ => _onCardHovered.OnNext((definition, cell.transform.position))).AddTo(cell);
                cell.OnPointerExit.Subscribe(_ => _onCardUnhovered.OnNext(Unit.Default)).AddTo(cell);
                
                _cells.Add(cell);
            }
        }

        public override void Close()
        {
            _onCardUnhovered.OnNext(Unit.Default);
            base.Close();
        }
    }
}
