/*
 * Connects card input events to the tooltip view. Hover, touch release and touch hold try to show
 * the tooltip for a card, while a drag start, a tap on nothing, or suppression hide it. When a
 * drag ends, a cooldown taken from the view makes hover events hide instead of show until it
 * passes. The cooldown is measured in unscaled time, so time scale does not stretch it.
 * Subscriptions are made in the injected Initialize and all released in Dispose.
 */
using R3;
using Norvatia.DI;
using UnityEngine;

public class CardTooltipPresenter : System.IDisposable
{
    [Inject]
    CardTooltipView _view;
    [Inject]
    CardInputService _cardInputService;

    readonly CompositeDisposable _disposables = new();
    /// <summary>
    /// Starts at 0, so hover works before any drag has ended.
    /// </summary>
    float _cooldownEndsAt;
    bool _suppressed;
    
    public void SetSuppressed(bool suppressed)
    {
        _suppressed = suppressed;
        // Clearing suppression does not reshow anything; the next input event decides.
        if (suppressed) _view.Hide();
    }

    [Inject]
    void Initialize()
    {
        _cardInputService.MouseOnCard.Subscribe(OnMouseOnCardChanged).AddTo(_disposables);
        _cardInputService.OnDragCard.Subscribe(OnDraggedCardChanged).AddTo(_disposables);
        _cardInputService.OnTouchTapCard.Subscribe(OnTouchTapCard).AddTo(_disposables);
        _cardInputService.OnTouchReleaseCard.Subscribe(OnTouchReleaseCard).AddTo(_disposables);
        _cardInputService.OnTouchHold.Subscribe(OnTouchHold).AddTo(_disposables);
    }

    public void Dispose()
    {
        _disposables.Dispose();
    }

    /// <summary>
    /// Hide when a card starts being dragged.
    /// When dragging ends, start a short cooldown before the tooltip can show again.
    /// </summary>
    void OnDraggedCardChanged(CardView card)
    {
        if (card != null)
            _view.Hide();
        else
            _cooldownEndsAt = Time.unscaledTime + _view.CooldownDuration;
    }

    void OnTouchTapCard(CardView card)
    {
        // Only a tap on empty space hides; a tap on a card leaves the tooltip as it is.
        if (card == null)
        {
            _view.Hide();
        }
    }
    
    void OnTouchReleaseCard(CardView card)
    {
        TryShow(card);
    }

    void OnTouchHold(CardView card)
    {
        TryShow(card);
    }
    
    void OnMouseOnCardChanged(CardView card)
    {
        // For example, if a drag ends at 5.00 s and the cooldown is 0.10 s, any hover event before
        // 5.10 s hides the tooltip.
        if (Time.unscaledTime < _cooldownEndsAt)
        {
            _view.Hide();
            return;
        }
        // Unlike the touch handlers, hover also hides when the card cannot be shown, so moving
        // onto a card with no description clears the old tooltip.
        if (!TryShow(card)) _view.Hide();
    }

    bool TryShow(CardView card)
    {
        if (_suppressed) return false;
        if (card == null) return false;
        if (card.HoverSuppressed) return false;
        if (card.CardInstance == null) return false;

        var def = card.CardInstance.Definition;
        // No description — don't show a bubble
        if (string.IsNullOrEmpty(def.Description)) return false;

        // The tooltip anchors to the card's visual root, and the zone selects its vertical gap.
        _view.Show(def.DisplayName, def.Description, def.Rarity, 
            def.Tribe == CardTribe.Beast, card.visualRoot, card.CurrentZone);
        return true;
    }
}
