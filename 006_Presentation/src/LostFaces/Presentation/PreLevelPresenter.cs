/*
 * Shows the pre-level popup for a level and drives its buttons and card tooltips. Play closes the
 * popup and opens deck selection for the same level; when deck selection is dismissed, the popup
 * is opened again for that level, which is why the level is kept in a field.
 */
using System;
using System.Collections.Generic;
using R3;
using Norvatia.DI;
using UnityEngine;

namespace LostFaces.Presentation
{
    public class PreLevelPresenter : IDisposable
    {
        [Inject] private PreLevelPopup _popup;
        [Inject] private DeckSelectPresenter _deckSelectPresenter;
        [Inject] private CardTooltipUiView _tooltip;
        
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private LevelDefinition _pendingLevel;
        
        [Inject]
        public void Initialize()
        {
            _popup.OnPlayClicked.Subscribe(_ => Play()).AddTo(_disposables);
            _popup.OnCloseClicked.Subscribe(_ => _popup.Close()).AddTo(_disposables);

            _popup.OnCardHovered.Subscribe(x => ShowTooltip(x.definition, x.position)).AddTo(_disposables);
            _popup.OnCardUnhovered.Subscribe(_ => _tooltip.Hide()).AddTo(_disposables);

            _deckSelectPresenter.OnDismissed.Subscribe(_ => Open(_pendingLevel)).AddTo(_disposables);
        }
        
        private void ShowTooltip(CardDefinition card, Vector3 position)
        {
            // Cards without a description show no tooltip, and any open one is hidden.
            if (string.IsNullOrEmpty(card.Description))
            {
                _tooltip.Hide();
                return;
            }

            _tooltip.Show(
                card.DisplayName,
                card.Description,
                card.Rarity,
                card.Tribe == CardTribe.Beast,
                position
            );
        }
        

        public void Open(LevelDefinition level)
        {
            _pendingLevel = level;
            
            var cards = new List<CardDefinition>();
            // Lists the enemy first, then sbires, then connected cards, dropping nulls and
            // repeats; e.g. enemy A, sbires [B, A, null], connected [C, B] gives [A, B, C].
            var seen = new HashSet<CardDefinition>();
            if (level.Enemy != null && seen.Add(level.Enemy)) cards.Add(level.Enemy);
            foreach (var s in level.Sbires)
                if (s != null && seen.Add(s)) cards.Add(s);
            foreach (var c in level.ConnectedCards)
                if (c != null && seen.Add(c)) cards.Add(c);
            
            _popup.Populate(level, cards);
            _popup.Open();
        }

        private void Play()
        {
            // Closing also emits the popup's unhover, hiding any open tooltip before deck
            // selection opens.
            _popup.Close();
            _deckSelectPresenter.Open(_pendingLevel);
        }

        public void Dispose() => _disposables.Dispose();
    }
}
