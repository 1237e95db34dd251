/*
 * Shows the current mana as a row of ManaView slots and a numeric label inside a frame sized to
 * the maximum. Callers set the maximum with InitMaxMana, then push new totals through UpdateMana,
 * which compares each total to the stored count and either adds completed slots or despawns them
 * from the end. While below the maximum, one trailing charging slot takes refill progress.
 * FlashMissing swaps that slot for blinking missing slots and restores it once the blinks have
 * ended. At the maximum, the filled slots switch to their max state and the label reads MAX with a
 * gradient.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class ManaCounterView : MonoBehaviour
{
    [SerializeField] RectTransform container;
    [SerializeField] ManaView manaViewPrefab;
    [SerializeField] TextMeshProUGUI manaText;
    [SerializeField] ManaAnimationConfig animationConfig;
    [SerializeField] Color maxTextTop = new Color(1f, 0.860f, 0.420f);
    [SerializeField] Color maxTextBottom = new Color(0.76f, 0.48f, 0.1f);
    [SerializeField] float manaSlotWidth = 35f;
    [SerializeField] float framePadding = 125f;

    [Header("Missing Mana Flash")]
    [SerializeField] Color missingColor = new Color(0.9f, 0.15f, 0.15f);
    [SerializeField] int missingBlinkCount = 3;
    [SerializeField] float missingBlinkDuration = 0.25f;

    /// <summary>
    /// Completed slots in display order. Spending removes them from the end.
    /// </summary>
    readonly List<ManaView> _filled = new();
    /// <summary>
    /// The single partly filled slot. It is null at or above the maximum and during a missing
    /// flash.
    /// </summary>
    ManaView _charging;

    int _maxMana;
    int _currentMana;
    /// <summary>
    /// Highest progress reported since the current charging slot was created. It goes back to zero
    /// only when a new charging slot is instantiated.
    /// </summary>
    float _chargeProgress;

    // Captured from the inspector text style on first InitMaxMana so MAX can be
    // shown via vertex-gradient overrides and restored when the value drops.
    Color _baseTextColor;
    bool _baseTextGradient;
    VertexGradient _baseColorGradient;
    bool _baseStyleCaptured;

    public void SetVisible(bool visible) => gameObject.SetActive(visible);

    public void InitMaxMana(int maxMana)
    {
        _maxMana = maxMana;

        // The style is captured only once, so a later call made while MAX is showing does not
        // record the MAX gradient as the base style.
        if (manaText != null && !_baseStyleCaptured)
        {
            _baseTextColor = manaText.color;
            _baseTextGradient = manaText.enableVertexGradient;
            _baseColorGradient = manaText.colorGradient;
            _baseStyleCaptured = true;
        }

        ResizeFrame();
        EnsureCharging();
        RefreshMaxState();
        RefreshText();
    }

    void ResizeFrame()
    {
        var frame = (RectTransform)transform;
        var size = frame.sizeDelta;
        // Example: a maximum of 10 with 35-wide slots and 125 padding gives a width of 475.
        size.x = _maxMana * manaSlotWidth + framePadding;
        frame.sizeDelta = size;
    }

    public void UpdateMana(int newValue)
    {
        // Negative totals count as zero. Example: going from 3 to 5 gives a delta of 2, so two
        // slots are granted.
        newValue = Mathf.Max(0, newValue);
        var delta = newValue - _currentMana;
        _currentMana = newValue;

        if (delta > 0)
        {
            GrantMana(delta);
        }
        else if (delta < 0)
        {
            SpendMana(-delta);
        }

        // Granting can use up the charging slot. A new one is created and moved to the end before
        // the max state is applied.
        EnsureCharging();
        RefreshMaxState();
        AnimateTextHighlight();
        RefreshText();
    }

    public void FlashMissing(int cost)
    {
        if (_maxMana <= 0) return;

        // Costs above the maximum are capped. Example: a cost of 7 with a maximum of 5 and 3
        // current gives 2 missing slots.
        var missingCount = Mathf.Min(cost, _maxMana) - _currentMana;
        if (missingCount <= 0) return;

        // The charging slot is removed so the missing slots sit right after the filled ones. Its
        // progress restarts from zero when it is recreated.
        if (_charging != null)
        {
            Destroy(_charging.gameObject);
            _charging = null;
        }

        for (var i = 0; i < missingCount; i++)
        {
            var missingMana = Instantiate(manaViewPrefab, container);
            missingMana.ShowAsMissing(missingColor);
            missingMana.BlinkAndDestroy(missingBlinkCount, missingBlinkDuration);
        }

        // Example: 3 blinks of 0.25 seconds give a 0.75 second delay.
        var totalDuration = missingBlinkCount * missingBlinkDuration;
        DOVirtual.DelayedCall(totalDuration, () =>
        {
            // The view may have been destroyed before the delayed call fires.
            if (this == null) return;
            EnsureCharging();
            RefreshMaxState();
        });
    }

    public void SetRefillProgress(float progress)
    {
        // Smaller values are ignored until a new charging slot resets the stored progress.
        if (progress < _chargeProgress) return;

        _chargeProgress = progress;
        _charging?.SetChargeProgress(progress);
    }

    void GrantMana(int amount)
    {
        // The first granted unit completes the existing charging slot instead of spawning a new
        // one.
        if (_charging != null && amount > 0)
        {
            _charging.Complete();
            _filled.Add(_charging);
            _charging = null;
            amount--;
        }

        for (var i = 0; i < amount; i++)
        {
            var mana = Instantiate(manaViewPrefab, container);
            mana.Complete();
            _filled.Add(mana);
        }
    }

    void SpendMana(int amount)
    {
        // The loop stops early if there are fewer filled slots than the amount.
        for (var i = 0; i < amount && _filled.Count > 0; i++)
        {
            var last = _filled.Count - 1;
            var mana = _filled[last];
            _filled.RemoveAt(last);
            mana.Despawn();
        }
    }

    void EnsureCharging()
    {
        if (_currentMana < _maxMana)
        {
            if (_charging == null)
            {
                _charging = Instantiate(manaViewPrefab, container);
                _chargeProgress = 0f;
            }
            _charging.transform.SetAsLastSibling();
        }
        else if (_charging != null)
        {
            var leftover = _charging;
            _charging = null;
            leftover.Despawn();
        }
    }

    void RefreshMaxState()
    {
        // A maximum of zero never counts as full, so a view that was never initialized does not
        // show MAX.
        var atMax = _maxMana > 0 && _currentMana >= _maxMana;
        foreach (var mana in _filled)
        {
            mana.SetMax(atMax);
        }
    }

    void RefreshText()
    {
        if (manaText == null) return;

        var atMax = _maxMana > 0 && _currentMana >= _maxMana;
        manaText.text = atMax ? "MAX" : $"{_currentMana}";

        if (atMax)
        {
            manaText.enableVertexGradient = true;
            manaText.colorGradient = new VertexGradient(maxTextTop, maxTextTop, maxTextBottom, maxTextBottom);
        }
        else
        {
            manaText.enableVertexGradient = _baseTextGradient;
            manaText.colorGradient = _baseColorGradient;
            manaText.color = _baseTextColor;
        }
    }

    void AnimateTextHighlight()
    {
        if (animationConfig == null) return;

        if (manaText != null)
        {
            // Killing the previous tween lets rapid updates restart the punch instead of stacking.
            manaText.transform.DOKill();
            // The scale jumps straight to the punch scale, then eases back to one.
            manaText.transform.DOScale(Vector3.one, animationConfig.textPunchScaleDuration)
                              .From(animationConfig.textPunchScale, true)
                              .SetEase(Ease.OutCubic);
        }
    }
}
