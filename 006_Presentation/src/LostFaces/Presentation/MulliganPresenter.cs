/*
 * Runs the mulligan step: an open mulligan command fans the offered cards out in a popup, the
 * player toggles which to keep, and confirm enqueues a resolve command with kept and discarded
 * cards. While the popup is open, lanes are paused, dragging is off and input is limited to the
 * fanned cards; confirm undoes these. Per-popup subscriptions sit in fields apart from the
 * long-lived one so they can be dropped on confirm.
 */
using System.Collections.Generic;
using R3;
using Norvatia.DI;
using UnityEngine;

namespace LostFaces.Presentation
{
    public class MulliganPresenter : System.IDisposable
    {
        [Inject] private CommandExecutor _executor;
        [Inject] private LaneAnimator _lanes;
        [Inject] private MulliganPopupView _popup;
        [Inject] private CardFanService _fan;
        [Inject] private CardInputService _input;
        [Inject] private CardDragController _drag;
        
        private const float CardBaseScale = 1.3f;
        
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private OpenMulliganCommand _activeCommand;
        private List<CardView> _activeCardViews;
        /// <summary>
        /// Holds positions in the spawned view list, which OnConfirm reads as positions in the
        /// command's Offered list, so the two lists are paired by index.
        /// </summary>
        private HashSet<int> _selectedToKeep;
        
        private System.IDisposable _activeTapSubscription;
        private System.IDisposable _activeConfirmSubscription;
        private System.IDisposable _activeHoverSubscription;
        private CardView _hoveredCard;

        
        [Inject]
        public void Initialize()
        {
            _executor.Commands<OpenMulliganCommand>().Subscribe(OnMulliganCommand).AddTo(_disposables);
        }

        private void OnMulliganCommand(OpenMulliganCommand cmd)
        {
            if (cmd.Offered.Count == 0)
            {
                // With nothing offered no popup opens, and the resolve command is enqueued at once
                // with two empty lists.
                _executor.EnqueueCommand(new ResolveMulliganCommand(new List<CardInstance>(), new List<CardInstance>()));
                return;
            }
            OpenPopup(cmd);
        }

        private void OpenPopup(OpenMulliganCommand cmd)
        {
            _activeCommand = cmd;
            _selectedToKeep = new HashSet<int>();
            _activeCardViews = _fan.Spawn(
                cmd.Offered,
                _popup.CardOriginPosition,
                _popup.CardSpacing,
                _popup.CardSortingLayer,
                _popup.CardBaseSortingOrder,
                CardBaseScale);

            // Every card starts unmarked, meaning it is discarded unless tapped.
            foreach (var v in _activeCardViews) v.UpdateKeepGlow(false);

            _popup.Open();
            _lanes.PauseAll();
            _drag.SetDragActive(false);
            _input.RestrictTo(_activeCardViews);

            _activeTapSubscription = _input.OnCardPressed.Subscribe(OnCardPressed);
            _activeConfirmSubscription = _popup.OnConfirmClicked.Subscribe(_ => OnConfirm());
            _activeHoverSubscription = _input.MouseOnCard.Subscribe(OnHoverChanged);
        }

        private void OnHoverChanged(CardView card)
        {
            if (_activeCardViews == null) return;

            // Cards outside this mulligan count as no hover, so only one fanned card is scaled up
            // at a time.
            CardView newHovered = card != null && _activeCardViews.Contains(card) ? card : null;
            if (_hoveredCard == newHovered) return;

            if (_hoveredCard != null) _hoveredCard.SetHoverScale(false);
            _hoveredCard = newHovered;
            if (_hoveredCard != null) _hoveredCard.SetHoverScale(true);
        }

        private void OnCardPressed(CardView view)
        {
            if (view == null) return;
            int idx = _activeCardViews.IndexOf(view);
            if (idx < 0) return;

            view.BumpAnimation();
            // Remove returns true when the index was already kept, so each tap flips the card
            // between keep and discard.
            if (_selectedToKeep.Remove(idx))
            {
                view.UpdateKeepGlow(false);
            }
            else
            {
                _selectedToKeep.Add(idx);
                view.UpdateKeepGlow(true);
            }
        }

        private void OnConfirm()
        {
            var keep = new List<CardInstance>();
            var discard = new List<CardInstance>();
            // Example: four offered cards with kept {0, 2} give keep [0, 2] and discard [1, 3].
            for (int i = 0; i < _activeCommand.Offered.Count; i++)
            {
                if (_selectedToKeep.Contains(i))
                    keep.Add(_activeCommand.Offered[i]);
                else
                    discard.Add(_activeCommand.Offered[i]);
            }

            _activeTapSubscription?.Dispose();
            _activeTapSubscription = null;
            _activeConfirmSubscription?.Dispose();
            _activeConfirmSubscription = null;
            _activeHoverSubscription?.Dispose();
            _activeHoverSubscription = null;
            if (_hoveredCard != null)
            {
                _hoveredCard.SetHoverScale(false);
                _hoveredCard = null;
            }

            foreach (var v in _activeCardViews)
            {
                v.UpdateKeepGlow(false);
                // Restores unit scale on every card, clearing the hover enlargement.
                v.transform.localScale = Vector3.one;
            }

            // Only the discarded cards are passed to Dismiss.
            _fan.Dismiss(discard);
            _popup.Close();
            _input.ClearRestriction();
            _lanes.ResumeAll();

            _activeCommand = null;
            _activeCardViews = null;
            _selectedToKeep = null;

            // Enqueued last, after the popup state has been cleared.
            _executor.EnqueueCommand(new ResolveMulliganCommand(keep, discard));
        }

        public void Dispose()
        {
            // Also drops the per-popup subscriptions in case this is disposed while a mulligan is
            // open.
            _activeTapSubscription?.Dispose();
            _activeConfirmSubscription?.Dispose();
            _activeHoverSubscription?.Dispose();
            _disposables.Dispose();
        }
    }
}
