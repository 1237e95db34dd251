/*
 * Keeps a slider and this scroll rect's vertical position in step, each chasing the other by a
 * fraction of the gap every frame. The direction depends on which control is held, which the hold
 * callbacks set, or on mouse wheel input. The remaining-distance flags keep the chase going after
 * release until the gap drops below 0.001.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class FlexibleScrollRect : ScrollRect
{
    [SerializeField] public Slider Slider;
    public float SmoothSliderValue = 0.05f;
    public float SmoothScrollValue = 0.02f;

    bool _holdingSlider;
    bool _holdingScroll;

    bool _scrollRemainingDist, _sliderRemainingDist;

    protected override void Awake()
    {
        base.Awake();
        if (Slider == null) Slider = GetComponentInChildren<Slider>();    
    }

    private void Update()
    {
        // Slider -> ScrollBar
        if(_holdingSlider || _scrollRemainingDist)
        {
            var dist = Slider.value - verticalNormalizedPosition;
            _scrollRemainingDist = Mathf.Abs(dist) > 0.001f;
            // With a gap of 0.5 and SmoothScrollValue 0.02, the first frame moves 0.01, and later
            // steps shrink as the gap closes.
            verticalNormalizedPosition += dist * SmoothScrollValue;
        }
        // ScrollBar -> Slider
        if (_holdingScroll || _sliderRemainingDist || Input.mouseScrollDelta.magnitude > 0f)
        {
            var dist = verticalNormalizedPosition - Slider.value;
            _sliderRemainingDist = Mathf.Abs(dist) > 0.001f;
            Slider.value = Mathf.Clamp01(Slider.value + dist * SmoothSliderValue);
        }

        // Releasing the left mouse button ends both holds.
        if(Input.GetMouseButtonUp(0))
        {
            _holdingSlider = false;
            _holdingScroll = false;
        }
    }

    public void OnSliderHold()
    {
        _holdingSlider = true;
        _sliderRemainingDist = false;
    }

    public void OnScrollHold()
    {
        _holdingScroll = true;
        _scrollRemainingDist = false;
    }

    public void Reset(float val = 1f)
    {
        Slider.value = val;
        verticalNormalizedPosition = val;
    }
}
