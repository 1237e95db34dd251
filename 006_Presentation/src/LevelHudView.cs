using R3;
using UnityEngine;

/// <summary>
/// The HUD deck button: opens the deck list, and marks the point where fragment cards fly.
/// </summary>
public class LevelHudView : MonoBehaviour
{
    [SerializeField] private CustomButton deckButton;

    public Observable<Unit> OnDeckClicked => deckButton.OnClickObservable;

    /// <summary>
    /// Screen pixels: the HUD canvas is a screen-space overlay, so its world position is the screen point.
    /// </summary>
    public Vector2 DeckScreenPosition => deckButton.transform.position;
}
