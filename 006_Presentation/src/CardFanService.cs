/*
 * Lays a list of cards out as a horizontal row centered on an origin, and later sends them away.
 * Spawn gets or creates each card's view through the injected CardViewsService, detaches it from
 * its parent, then positions, scales and sorts it and starts a staggered appear animation. Dismiss
 * plays the disappear animation on each view and hands it back to the same service.
 */
using System.Collections.Generic;
using Norvatia.DI;
using UnityEngine;

public class CardFanService
{
    [Inject] private CardViewsService _cardViews;

    private const float CardZStep = 0.05f;

    public List<CardView> Spawn(IReadOnlyList<CardInstance> cards, Vector3 origin, float spacing,
        string sortingLayer, int baseSortingOrder, float scale)
    {
        List<CardView> spawned = new List<CardView>(cards.Count);
        // Centers the row: with 3 cards and spacing 2 the offsets are -2, 0 and 2, and each later
        // card sits a step nearer the camera.
        float offsetStart = -(cards.Count - 1) * spacing * 0.5f;

        for (int i = 0; i < cards.Count; i++)
        {
            CardView cardView = _cardViews.GetOrCreate(cards[i]);
            cardView.transform.SetParent(null, false);
            cardView.transform.position = origin + Vector3.right * (offsetStart + i * spacing)
                                          + Vector3.back * ((i + 1) * CardZStep);
            cardView.transform.rotation = Quaternion.identity;
            cardView.transform.localScale = Vector3.one * scale;
            cardView.SetZone(Zone.None);
            cardView.SetBaseSorting(sortingLayer, baseSortingOrder + i);
            cardView.AppearAnimation(i * CardZStep, 0.25f);
            spawned.Add(cardView);
        }

        return spawned;
    }

    public void Dismiss(IEnumerable<CardInstance> cards)
    {
        foreach (CardInstance card in cards)
        {
            CardView cardView = _cardViews.GetOrCreate(card);
            cardView.transform.SetParent(null, true);
            cardView.DisappearAnimation();
            _cardViews.Release(cardView);
        }
    }
}
