using DG.Tweening;
using UnityEngine;

/// <summary>
/// Owns hand card layout (spacing/rotation/curve around the centre pivot).
/// Layout runs in OnTransformChildrenChanged rather than every Update, so it follows
/// any reparent into or out of the hand, whoever initiated it.
/// </summary>
public sealed class HandView : MonoBehaviour
{
    [SerializeField] private float handMoveDuration = 0.25f;

    [Header("Spacing")]
    [SerializeField] private float minHandSpacing = 0.54f;
    [SerializeField] private float maxHandSpacing = 0.96f;

    [Header("Tilt")]
    [SerializeField] private float minHandFanAngle = 0.92f;
    [SerializeField] private float maxHandFanAngle = 5.9f;

    [Header("Curve")]
    [SerializeField] private float minHandCurveHeight = 0.18f;
    [SerializeField] private float maxHandCurveHeight = 0.06f;

    [Header("Thresholds")]
    [Tooltip("Card count at which the fan jumps from flat (Y=0, no tilt) to max layout. Below this, hand is flat with maxHandSpacing.")]
    [SerializeField] private int cardsForMaxTilt = 4;
    [Tooltip("Card count at which tilt/spacing/curve reach their min values. Past this count, values stay at min (no further change).")]
    [SerializeField] private int cardsForMinTilt = 10;

    private const string handSortingLayer = "Hand";
    private const int handBaseSortingOrder = 0;

    private void OnTransformChildrenChanged()
    {
        // Skip the dragged card so the gap closes behind it during drag
        // Detection avoids needing OnDragEnded to know the child index at drop time
        Layout(FindDraggedChild());
    }

    private void OnValidate()
    {
        if (Application.isPlaying && isActiveAndEnabled)
        {
            Layout();
        }
    }

    public void AttachToHand(CardView view, int index = -1)
    {
        // Reparenting triggers OnTransformChildrenChanged and so a Layout; SetSiblingIndex below
        // triggers another with the final order.
        if (view.transform.parent != transform)
        {
            view.transform.SetParent(transform);
        }

        // Reactivate in case the card was released to the pool (SetActive(false)) while
        // sitting elsewhere in the hierarchy — HandView is the deliberate entry point to
        // hand placement and must leave the card usable, not invisible.
        if (!view.gameObject.activeSelf)
        {
            view.gameObject.SetActive(true);
        }

        view.SetBoardToken(false);
        view.SetColliderTrigger(true);
        view.SetDragGhost(false);
        // An explicit slot keeps the card at that index rather than appended at the far end.
        if (index < 0)
        {
            // The card is already a child here, so childCount - 1 is the last slot.
            index = transform.childCount - 1; // Attach card at the end of sibling list, so it 
                                              // will become Last child and therefore appear last in a line
                                              // - far right
        }
        view.transform.SetSiblingIndex(index);
        view.SetZone(Zone.Hand);
        view.SetBoardToken(false);
        view.RefreshStats();
    }

    // Re-lays out the hand, leaving out the excluded card.
    public void ClearHandInsertionPreview(CardView exclude = null)
    {
        Layout(exclude);
    }

    // Slot count excludes a dragged-out card so the pitch recentres for the hand
    // as it will be after the drop.
    public void Layout(CardView exclude = null)
    {
        int childCount = transform.childCount;
        if (childCount == 0)
        {
            return;
        }

        // The excluded card is assumed to be a child; slots drop by one so the remaining cards
        // close the gap.
        int slots = exclude != null ? childCount - 1 : childCount;
        (float spacing, float fanAngle, float curveHeight) = GetLayoutParameters(slots);

        // With 5 slots at 0.8 spacing, total width is 3.2 and cards sit at -1.6, -0.8, 0, 0.8 and
        // 1.6.
        float totalWidth = (slots - 1) * spacing;
        float firstLocalX = -0.5f * totalWidth;
        float centerIndex = (slots - 1) * 0.5f;

        // Loop still walks all children in transform order; `slot` is just the child's
        // rank once the dragged card is set aside, which is what spacing/fan/sorting key off
        int slot = 0;
        for (int i = 0; i < childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (exclude != null && child == exclude.transform)
            {
                continue;
            }

            int childSlot = slot;
            float x = firstLocalX + childSlot * spacing;
            // 0/0 guard: a lone card (slots == 1) has centerIndex of 0, which
            // would otherwise make the division below produce NaN
            float offsetFromCenter = centerIndex <= 0f
                ? 0f
                : (childSlot - centerIndex) / centerIndex;
            // The offset is -1 at the edges and 0 in the middle, so edge cards drop by the full
            // curve height and the centre card not at all.
            float y = -curveHeight * offsetFromCenter * offsetFromCenter;
            // Cards left of centre tilt positive and those on the right negative, by fanAngle per
            // slot away from centre.
            float fanRot = -(childSlot - centerIndex) * fanAngle;
            Vector3 localPosition = new Vector3(x, y, 0f);

            // Kill first so the only target for this layout wins — without it, a
            // sibling Layout call landing mid-tween starts a second tween on
            // the same position field, and the two fight
            child.DOKill();
            child.DOLocalMove(localPosition, handMoveDuration)
                .SetEase(Ease.OutCubic);

            CardView view = child.GetComponent<CardView>();
            // Sorting order follows the slot, so cards further right draw above those to their
            // left.
            view.SetBaseSorting(handSortingLayer, childSlot);
            view.SetZone(Zone.Hand);
            view.SetHandFanRotation(fanRot, handMoveDuration);

            slot++;
        }
    }

    private CardView FindDraggedChild()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            CardView view = transform.GetChild(i).GetComponent<CardView>();
            if (view != null && view.CurrentVisualState == CardVisualState.Dragged)
            {
                return view;
            }
        }

        return null;
    }

    private (float spacing, float fanAngle, float curveHeight) GetLayoutParameters(int slots)
    {
        if (slots < cardsForMaxTilt)
        {
            // Flat, no fan, no curve
            return (maxHandSpacing, 0f, 0f);
        }

        // Max(1, ...) prevents a division by zero when both thresholds are equal.
        int range = Mathf.Max(1, cardsForMinTilt - cardsForMaxTilt);
        // With defaults 4 and 10, seven cards give t = 3/6 = 0.5, so spacing is 0.75, and tilt and
        // curve are halfway between their maximum and minimum values.
        float t = Mathf.Clamp01((slots - cardsForMaxTilt) / (float)range);
        return (
            Mathf.Lerp(maxHandSpacing, minHandSpacing, t),
            Mathf.Lerp(maxHandFanAngle, minHandFanAngle, t),
            Mathf.Lerp(maxHandCurveHeight, minHandCurveHeight, t)
        );
    }
}
