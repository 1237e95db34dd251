/*
 * Fades a Graphic in and out without end, one second each way, with a sequence built paused in
 * Awake.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PulsatingIndicator : MonoBehaviour
{
    public Graphic Graphic;
    public bool ActivateOnAwake;
    
    private Sequence _loop;
    
    private void Awake()
    {
        _loop = DOTween.Sequence();

        _loop.Append(Graphic.DOFade(1, 1f).From(0).SetEase(Ease.InOutQuad));
        _loop.Append(Graphic.DOFade(0, 1f).SetEase(Ease.InOutQuad));
        
        // -1 loops forever; Activate pauses and resumes from the current point rather than
        // restarting.
        _loop.SetLoops(-1);
        _loop.Pause();
        
        if (ActivateOnAwake) Activate(true);
    }
    
    public void Activate(bool active)
    {
        if (active)
        {
            _loop.Play();
        }
        else
        {
            _loop.Pause();
        }
    }

    /// <summary>
    /// Kills the sequence so it no longer drives the destroyed Graphic.
    /// </summary>
    private void OnDestroy()
    {
        _loop.Kill();
    }
}
