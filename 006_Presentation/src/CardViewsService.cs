/*
 * Pools CardView objects and keeps at most one active view per CardInstance, using two
 * dictionaries kept in step. GetOrCreate reuses a pooled view or instantiates the prefab, binds it
 * and records the pair in both directions. Release and ClearAll remove both entries and push the
 * view back onto the stack. A released view that is still disappearing goes back to the pool only
 * when its Disappeared event fires, and every pooled view is deactivated and reparented under
 * poolRoot.
 */
using System.Collections.Generic;
using System.Linq;
using Norvatia.DI;
using UnityEngine;

public sealed class CardViewsService : MonoBehaviour
{
    [SerializeField]
    private Transform cardSpawnPoint;
    [SerializeField]
    private CardView cardPrefab;
    [SerializeField]
    private Transform poolRoot;

    [Inject]
    private CardRendersRoot _cardRendersRoot;

    /// <summary>
    /// The forward and reverse maps must hold the same pairs: GetOrCreate and TryGet look up by
    /// instance, while Release looks up by view.
    /// </summary>
    private readonly Dictionary<CardInstance, CardView> _activeCardsByInstance = new();
    private readonly Dictionary<CardView, CardInstance> _activeInstancesByView = new();
    private readonly Stack<CardView> _availableViews = new();

    public CardView TryGet(CardInstance card)
    {
        if (card == null)
        {
            return null;
        }

        return _activeCardsByInstance.TryGetValue(card, out var view) ? view : null;
    }

    public CardView GetOrCreate(CardInstance card)
    {
        if (card == null)
        {
            return null;
        }

        // A repeated call for the same instance returns the existing view instead of binding a
        // second one.
        if (_activeCardsByInstance.TryGetValue(card, out var existingView))
        {
            return existingView;
        }

        var view = GetOrCreateCardFromPool();
        view.Bind(card);
        view.gameObject.SetActive(true);
        _activeCardsByInstance[card] = view;
        _activeInstancesByView[view] = card;
        return view;
    }

    public void Release(CardView view)
    {
        if (view == null)
        {
            return;
        }

        if (!_activeInstancesByView.Remove(view, out var card))
        {
            return;
        }

        _activeCardsByInstance.Remove(card);

        // Both map entries are already gone here, so a new GetOrCreate for the same instance gets
        // a different view while this one finishes disappearing.
        if (view.IsDisappearing)
        {
            view.Disappeared += () => ReturnToPool(view);
            return;
        }

        ReturnToPool(view);
    }

    public void ClearAll()
    {
        // ClearAll returns each view at once and does not wait for any disappearing animation.
        foreach (var pair in _activeCardsByInstance.ToList())
        {
            var view = pair.Value;
            _activeInstancesByView.Remove(view);
            view.gameObject.SetActive(false);
            ReturnToPool(view);
        }

        _activeCardsByInstance.Clear();
    }

    private void ReturnToPool(CardView view)
    {
        if (view == null)
        {
            return;
        }

        view.gameObject.SetActive(false);
        view.transform.SetParent(poolRoot);
        _availableViews.Push(view);
    }

    private CardView GetOrCreateCardFromPool()
    {
        if (_availableViews.Count > 0)
        {
            var view = _availableViews.Pop();
            // A popped view that Unity has already destroyed compares equal to null; this call
            // then instantiates a new prefab instead.
            if (view != null)
            {
                view.transform.position = cardSpawnPoint.position;
                view.ResetView();
                return view;
            }
        }

        var newView = Object.Instantiate(cardPrefab, cardSpawnPoint.position, Quaternion.identity);
        // Only newly instantiated views get the rendering root; reused views keep the one they
        // were given when created.
        newView.BindRenderingRoot(_cardRendersRoot);

        return newView;
    }
}
