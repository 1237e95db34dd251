/*
 * Shows a slide-in panel listing the cards of a deck, one pooled row per card. Show rebuilds the
 * rows from the given card instances, then activates and animates the panel. The close button's
 * click runs Hide, which slides the panel out and deactivates it when the tween ends. Rows are
 * reused by position across calls and are never destroyed.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using R3;
using R3.Triggers;
using UnityEngine;
using UnityEngine.UI;

namespace LostFaces.Presentation
{
    public sealed class DeckOverlayView : MonoBehaviour
    {
        [Header("UI References")]
        [SerializeField] private RectTransform root;
        [SerializeField] private Transform cardListParent;
        [SerializeField] private CustomButton closeButton;
        [SerializeField] private ScrollRect scrollRect;
        
        [Header("Prefabs")]
        [SerializeField] private DeckCardCell cardCellPrefab;
    
        /// <summary>
        /// Grows to the largest card count shown so far; rows past the current count stay inactive.
        /// </summary>
        private readonly List<DeckCardCell> _cardCellPool = new List<DeckCardCell>();

        private void Awake()
        {
            closeButton.OnClickObservable.Subscribe(_ => Hide()).AddTo(this);
        }

        public void Show(IEnumerable<CardInstance> cards)
        {
            RefreshDeckContents(cards);
            
            root.gameObject.SetActive(true);
            // Kills a running Hide tween first, otherwise its completion callback could deactivate
            // the panel right after it was shown.
            root.DOKill();
            root.DOAnchorPosX(0, 0.3f).From(new Vector2(-300, 0)).SetEase(Ease.OutBack);
        }

        private void Hide()
        {
            root.DOKill();
            root.DOAnchorPosX(-700, 0.2f).SetEase(Ease.OutQuad).OnComplete(() =>
            {
                root.gameObject.SetActive(false);
            });
        }

        private void RefreshDeckContents(IEnumerable<CardInstance> cards)
        {
            // Sorts by base cost, then by name; e.g. Wolf 2, Rat 1, Bear 2 gives Rat, Bear, Wolf.
            // Repeated cards stay as separate rows.
            var sortedCards = cards.Select(instance => instance.Definition).OrderBy(c => c.BaseCost).ThenBy(c => c.DisplayName)
                .ToList();
            
            HideAllCells();

            for (int i = 0; i < sortedCards.Count; i++)
            {
                var cell = GetOrCreateCell(i);
                cell.Initialize(sortedCards[i]);
                cell.gameObject.SetActive(true);
                // Keeps the child order under cardListParent matching the sorted order.
                cell.transform.SetSiblingIndex(i);
            }
            
            if (scrollRect != null)
                scrollRect.verticalNormalizedPosition = 1f;
        }

        private DeckCardCell GetOrCreateCell(int index)
        {
            if (index < _cardCellPool.Count)
            {
                return _cardCellPool[index];
            }
            
            var newCell = Instantiate(cardCellPrefab, cardListParent);
            _cardCellPool.Add(newCell);
            return newCell;
        }

        private void HideAllCells()
        {
            foreach (var cell in _cardCellPool)
            {
                cell.gameObject.SetActive(false);
            }
        }
    }
}
