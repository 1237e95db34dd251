/*
 * Shows and hides a pop-up panel with DOTween animations set by SetUpdate(true) to run on unscaled
 * time, so they play even when Time.timeScale is zero. Open enables the optional dark, blur and
 * saturation backgrounds and the root, then plays the entrance chosen by OpeningType; Close
 * reverses these and schedules hiding the root after DisappearingDuration. A static counter shared
 * by all instances backs IsAnyPopupOpened, and a static queue of open actions lets callers defer
 * an open until a pop-up closes, each Close running one queued action.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


public class Popup : MonoBehaviour
{
    [Header("Visual Elements")]
    [SerializeField] protected Image darkBG;
    [SerializeField] protected Image blurBG;
    [SerializeField] protected Image saturationBG;
    [SerializeField] protected GameObject root;
    [SerializeField] protected RectTransform scaledRoot;
    [SerializeField] protected CanvasGroup canvasGroup;
    
    [Header("Config")]
    public OpeningType OpeningType;
    public float DarkBGOpacity;
    public float AppearingDuration = .3f;
    public float DisappearingDuration = .2f;
    /// <summary>
    /// Multiplies the root's width or height to get the off-screen point used by the slides; -1
    /// means one full width to the left or one full height below, e.g. width 800 gives x = -800.
    /// </summary>
    public float SideFactor = -1;

    public bool Opened { get; private set; }
    public static bool IsAnyPopupOpened => _nbOpened > 0;

    private Tween _finishClosing;

    /// <summary>
    /// Shared by every Popup; it changes only when Opened flips, so calling Open or Close twice in
    /// a row doesn't count twice.
    /// </summary>
    private static int _nbOpened;
    
    public virtual void Open()
    {
        if (!Opened) _nbOpened++;

        Opened = true;
        
        if (darkBG)
        {
            darkBG.gameObject.SetActive(true);
            // Stops a running close fade whose OnComplete would otherwise deactivate the image
            // after this open.
            darkBG.DOKill();
            darkBG.DOFade(DarkBGOpacity, AppearingDuration).From(0).SetUpdate(true);
        }

        if (blurBG)
        {
            blurBG.gameObject.SetActive(true);
            blurBG.DOKill();
            blurBG.material.DOFloat(1, "_Size", AppearingDuration).From(0).SetUpdate(true);
        }
        
        if (saturationBG)
        {
            saturationBG.gameObject.SetActive(true);
            saturationBG.DOKill();
            // Tweens the shader's "_Saturation" from 1 down to .4; Close tweens it back to 1
            // before hiding the image.
            saturationBG.material.DOFloat(.4f, "_Saturation", AppearingDuration).From(1).SetUpdate(true);
        }
        
        root.SetActive(true);
        // Cancels a pending delayed hide from a recent Close, which would otherwise deactivate
        // root just after this open.
        _finishClosing.Kill();
        canvasGroup.DOKill();
        canvasGroup.alpha = 1;
        switch (OpeningType)
        {
            case OpeningType.Fade:
                canvasGroup.DOFade(1, AppearingDuration).From(0).SetUpdate(true);
                break;
            case OpeningType.ExpandY:
                // Each scale entrance starts from a fixed fraction and ends at 1, undoing the
                // shrink Close leaves, e.g. ExpandY goes from .5 to 1 with a small overshoot from
                // OutBack.
                scaledRoot.transform.DOScaleY(1, AppearingDuration).SetEase(Ease.OutBack).From(.5f).SetUpdate(true);
                break;
            case OpeningType.ExpandX:
                scaledRoot.transform.DOScaleX(1, AppearingDuration).SetEase(Ease.OutBack).From(.5f).SetUpdate(true);
                break;
            case OpeningType.SideSlide:
                // Starts one root width times SideFactor away and ends at anchored x 0.
                scaledRoot.DOAnchorPosX(0, AppearingDuration)
                    .From(new Vector2(scaledRoot.rect.width * SideFactor, 0)).SetUpdate(true);
                break;
            case OpeningType.BottomSlide:
                scaledRoot.DOAnchorPosY(0, AppearingDuration)
                    .From(new Vector2(0, scaledRoot.rect.height * SideFactor))
                    .SetUpdate(true);
                break;
            case OpeningType.Pop:
                scaledRoot.transform.DOScale(1, AppearingDuration).SetEase(Ease.OutQuad).From(.75f).SetUpdate(true);
                break;
            case OpeningType.PopBack:
                scaledRoot.transform.DOScale(1, AppearingDuration).SetEase(Ease.OutBack).From(0).SetUpdate(true);
                break;
            // Uses a fixed .2 seconds rather than AppearingDuration.
            case OpeningType.Scale:
                scaledRoot.transform.DOScale(1, .2f).From(.8f).SetUpdate(true);
                break;
            // An OpeningType value with no case throws, after the backgrounds and root have
            // already been enabled.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public virtual void Close()
    {
        if (Opened) _nbOpened--;

        Opened = false;
        if (darkBG)
        {
            darkBG.DOKill();
            darkBG.DOFade(0, DisappearingDuration).SetUpdate(true).OnComplete(() => { darkBG.gameObject.SetActive(false); });
        }

        if (blurBG)
        {
            blurBG.DOKill();
            blurBG.material.DOFloat(0, "_Size", DisappearingDuration).SetUpdate(true)
                .OnComplete(() => { blurBG.gameObject.SetActive(false); });
        }
        
        if (saturationBG)
        {
            saturationBG.DOKill();
            saturationBG.material.DOFloat(1, "_Saturation", DisappearingDuration).SetUpdate(true)
                .OnComplete(() => { saturationBG.gameObject.SetActive(false); });
        }

        // Fade and Scale have no case here and rely only on the canvas group fade below.
        switch (OpeningType)
        {
            case OpeningType.ExpandY:
                scaledRoot.transform.DOScaleY(.01f, DisappearingDuration).SetUpdate(true);
                break;
            case OpeningType.ExpandX:
                scaledRoot.transform.DOScaleX(.01f, DisappearingDuration).SetUpdate(true);
                break;
            case OpeningType.SideSlide:
                // Slides off-screen, then OnComplete puts the anchored position back at zero for
                // the next Open.
                scaledRoot.DOAnchorPosX(scaledRoot.rect.width * SideFactor, DisappearingDuration)
                    .SetUpdate(true).OnComplete(() => scaledRoot.anchoredPosition = new Vector2(0, 0));
                break;
            case OpeningType.BottomSlide:
                scaledRoot.DOAnchorPosY(scaledRoot.rect.height * SideFactor, DisappearingDuration).SetUpdate(true)
                    .OnComplete(() => scaledRoot.anchoredPosition = new Vector2(0, 0));
                break;
            case OpeningType.Pop:
            case OpeningType.PopBack:
                scaledRoot.transform.DOScale(.1f, DisappearingDuration).SetEase(Ease.InQuad).SetUpdate(true);
                break;
        }
        
        canvasGroup.DOFade(0, DisappearingDuration).SetUpdate(true);
        _finishClosing.Kill();
        // Root is hidden only after the fade ends, and alpha is faded back to 1; Open sets alpha to 1
        // itself, since it kills these tweens.
        _finishClosing = DOVirtual.DelayedCall(DisappearingDuration, () =>
        {
            canvasGroup.DOFade(1,DisappearingDuration).SetUpdate(true);
            root.SetActive(false);
        }).SetUpdate(true);

        // Runs one queued open per close, taking the head first. It is removed before it runs, so
        // an action that closes another pop-up runs the next one.
        if (_openQueue.Count > 0)
        {
            Action next = _openQueue[0];
            _openQueue.RemoveAt(0);
            next.Invoke();
        }
    }
    
    /// <summary>
    /// Hides the backgrounds and root at once without animation and, unlike Close, runs no queued
    /// open action.
    /// </summary>
    public void QuickClose()
    {
        if (Opened) _nbOpened--;

        Opened = false;
        if (darkBG) darkBG.gameObject.SetActive(false);
        
        if (saturationBG) saturationBG.gameObject.SetActive(false);
        if (blurBG)       blurBG.gameObject.SetActive(false);
        
        root.SetActive(false);
    }
    
    /// <summary>
    /// Static list shared by all pop-ups; actions are added at the end and Close takes them from
    /// the front.
    /// </summary>
    public static List<Action> _openQueue = new List<Action>();
    public static void AddOpenToQueue(Action action)
    {
        _openQueue.Add(action);
    }

    /// <summary>
    /// Runs the action now only when no pop-up counts as open; e.g. with one pop-up open, the
    /// action is queued and runs when that pop-up's Close has already lowered the count.
    /// </summary>
    public static void OpenOrAddToQueue(Action action)
    {
        if (IsAnyPopupOpened)
        {
            AddOpenToQueue(action);
        }
        else
        {
            action.Invoke();
        }
    }
}
