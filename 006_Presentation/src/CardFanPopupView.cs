/*
 * Abstract popup base that exposes serialized layout values for its cards: an origin position, the
 * spacing between cards, a sorting layer and a base sorting order.
 */
using UnityEngine;

public abstract class CardFanPopupView : PopupExtension
{
    [SerializeField] private float cardSpacing = 2f;
    [SerializeField] private Vector3 cardOriginPosition;
    [SerializeField, SortingLayer] private string cardSortingLayer;
    [SerializeField] private int cardBaseSortingOrder;

    public Vector3 CardOriginPosition => cardOriginPosition;
    public float CardSpacing => cardSpacing;
    public string CardSortingLayer => cardSortingLayer;
    public int CardBaseSortingOrder => cardBaseSortingOrder;
}
