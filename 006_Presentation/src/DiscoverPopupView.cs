/*
 * Discover popup type that adds nothing to CardFanPopupView.
 */
using UnityEngine;

public class DiscoverPopupView : CardFanPopupView
{
}
