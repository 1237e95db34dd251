/*
 * Drives the visible face of one card. Bind reads the card's definition once to set the artwork,
 * frame tint, rarity gems and which health and cost holders show, then Refresh writes the current
 * health and cost numbers and tints them by stat state. Two flags set in Bind decide whether the
 * cost is paid in corruption and whether it is hidden, and every later cost call depends on them,
 * so Bind must run before the other methods give correct output. The Animate methods write a new
 * number and play a DOTween scale punch from an enlarged size back to 1; most of them skip when
 * the text already shows that value.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public sealed class CardFaceView : MonoBehaviour
{
    [SerializeField] private GameObject root;
    [SerializeField] private SpriteRenderer artworkRenderer;
    [SerializeField] private SpriteRenderer frameRenderer;
    [SerializeField] private GameObject healthHolder;
    [SerializeField] private GameObject costHolder;
    [SerializeField] private GameObject corruptionCostHolder;
    [SerializeField] private TextMeshPro healthText;
    [SerializeField] private TextMeshPro costText;
    [SerializeField] private TextMeshPro corruptionCostText;
    [SerializeField] private GameObject rarityGemRoot;
    [SerializeField] private GameObject rareGemRoot;
    [SerializeField] private GameObject legendaryGemRoot;
    [SerializeField] private CardAnimationsConfig animationsConfig;

    [Header("Colors")]
    [SerializeField] private Color damageColor = Color.red;
    [SerializeField] private Color buffColor = Color.green;
    [SerializeField] private Color noneFrameColor;
    [SerializeField] private Color natureFrameColor;
    [SerializeField] private Color arcaneFrameColor;
    [SerializeField] private Color occultFrameColor;
    [SerializeField] private Color enemyFrameColor;

    /// <summary>
    /// Chosen in Bind. It selects which of the two cost holders and texts every later cost update
    /// targets.
    /// </summary>
    private bool _costsCorruption;
    /// <summary>
    /// True for heroes, for cards whose state hides the cost, or after HideCost. While true it
    /// overrides any SetCostVisible(true) until the next Bind recomputes it.
    /// </summary>
    private bool _hideCost;

    /// <summary>
    /// Read from the artwork object, not from this component's own object.
    /// </summary>
    public int ContentLayer => artworkRenderer.gameObject.layer;

    public void SetVisible(bool visible)
    {
        root.SetActive(visible);
    }

    public void Bind(CardInstance card)
    {
        // A null card leaves the face exactly as it was.
        if (card == null)
        {
            return;
        }

        _costsCorruption = card.Definition.CostType == CardCostType.Corruption;
        // This must be set before SetCostVisible below, which reads it.
        _hideCost = card.IsHero() || card.State.HideCost;

        artworkRenderer.sprite = card.Definition.Artwork;
        frameRenderer.color = SchoolFrameColor(card.Definition.School);
        RefreshRarity(card.Definition.Rarity);
        // Only heroes show health on bind; SetHealthVisible can change that later.
        healthHolder.SetActive(card.IsHero());
        // Enemy-side cards get no cost. For other cards SetCostVisible still applies _hideCost, so
        // a hero passes true here but shows nothing.
        SetCostVisible(!card.IsEnemySide());
        Refresh(card);
    }

    public void Refresh(CardInstance card)
    {
        if (card == null)
        {
            return;
        }

        healthText.text = card.Health.ToString();
        // Only the text for the active cost type is written; the other text keeps whatever it
        // showed before.
        TextMeshPro active = _costsCorruption ? corruptionCostText : costText;
        active.text = card.Cost.ToString();
        UpdateStatColor(healthText, card.GetHealthState());
        UpdateStatColor(active, card.GetCostState());
    }

    public void SetHealthVisible(bool visible)
    {
        healthHolder.SetActive(visible);
    }

    public void SetCostVisible(bool visible)
    {
        // Example: a hero passing true ends up with false here, so both holders go inactive. A
        // non-hero corruption card passing true shows only the corruption holder.
        visible &= !_hideCost;
        costHolder.SetActive(visible && !_costsCorruption);
        corruptionCostHolder.SetActive(visible && _costsCorruption);
    }

    public void HideCost()
    {
        // Set before the call so that later SetCostVisible(true) calls keep the cost hidden.
        _hideCost = true;
        SetCostVisible(false);
    }

    public void AnimateDamage(int newHealth, CardStatState state)
    {
        // Compares against the displayed text, so repeating the same health plays no punch and
        // leaves the color as it is.
        if (healthText.text == newHealth.ToString())
        {
            return;
        }
        healthText.text = newHealth.ToString();
        // Punches the scale from the config's start size back to 1 over the config's duration.
        healthText.transform.DOScale(1, animationsConfig.healthTextScaleDuration).From(animationsConfig.healthTextScaleFrom);
        UpdateStatColor(healthText, state);
    }

    public void AnimateHeal(int newHealth, CardStatState state)
    {
        // Unlike AnimateDamage, this writes and punches even when the value is unchanged, with a
        // fixed 0.2s punch from 1.5x.
        healthText.text = newHealth.ToString();
        healthText.transform.DOScale(1, 0.2f).From(1.5f);
        UpdateStatColor(healthText, state);
    }

    public bool AnimateStat(CardStat stat, int newValue, CardStatState state)
    {
        // Only Health and Cost map to a text; any other stat returns false without touching the
        // face.
        TextMeshPro text = stat switch
        {
            CardStat.Health => healthText,
            CardStat.Cost => _costsCorruption ? corruptionCostText : costText,
            _ => null
        };
        if (text == null)
        {
            return false;
        }
        if (text.text == newValue.ToString())
        {
            return false;
        }

        text.text = newValue.ToString();

        // Kills running tweens on the transform first, so a quick second change restarts the punch
        // from 2x rather than stacking on a half-finished one.
        text.transform.DOKill();
        text.transform.DOScale(1, 0.25f).From(2f).SetEase(Ease.OutQuad);
        UpdateStatColor(text, state);
        return true;
    }

    // Returns false when nothing visually changed.
    public bool AnimateCostDecay(int newValue, CardStatState state)
    {
        TextMeshPro text = _costsCorruption ? corruptionCostText : costText;
        if (text.text == newValue.ToString())
        {
            return false;
        }

        text.text = newValue.ToString();

        text.transform.DOKill();
        text.transform.DOScale(1, 0.25f).From(2f).SetEase(Ease.OutQuad);

        // Kills any earlier color tween, then flashes from the damage color to the state color
        // over 0.25s instead of setting the color at once.
        text.DOKill();
        text.DOColor(StateColor(state), 0.25f).From(damageColor).SetEase(Ease.InQuad);
        return true;
    }

    private void RefreshRarity(RarityTier tier)
    {
        // Example: Rare turns on the gem root and the rare gem; Common turns all three off.
        rarityGemRoot.SetActive(tier != RarityTier.Common);
        rareGemRoot.SetActive(tier == RarityTier.Rare);
        legendaryGemRoot.SetActive(tier == RarityTier.Legendary);
    }

    private void UpdateStatColor(TextMeshPro text, CardStatState state)
    {
        text.color = StateColor(state);
    }

    /// <summary>
    /// Any school not listed falls back to noneFrameColor.
    /// </summary>
    private Color SchoolFrameColor(CardSchool school) => school switch
    {
        CardSchool.Nature => natureFrameColor,
        CardSchool.Arcane => arcaneFrameColor,
        CardSchool.Occult => occultFrameColor,
        CardSchool.Enemy => enemyFrameColor,
        _ => noneFrameColor
    };

    /// <summary>
    /// Any state other than Negative or Positive renders plain white rather than a serialized
    /// color.
    /// </summary>
    private Color StateColor(CardStatState state) => state switch
    {
        CardStatState.Negative => damageColor,
        CardStatState.Positive => buffColor,
        _ => Color.white
    };
}
