/*
 * A singleton that plays UI sound clips on one shared AudioSource; each call swaps the clip, so a
 * new sound cuts off the previous one.
 */
using UnityEngine;

public class SfxManager : MonoBehaviour
{
    public AudioSource SfxPlayer;
    public AudioClip ClickMain;
    public AudioClip ClickSecond;
    public AudioClip HoverMain;
    public AudioClip HoverSecond;
    public AudioClip Confirm;
    public AudioClip Cancel;
    public AudioClip CardMove;
    public bool Mute;
    
    public static SfxManager Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    public void PlaySfx(AudioClip clip)
    {
        // A null clip or Mute returns without playing.
        if (clip == null || Mute) return;
        SfxPlayer.clip = clip;
        SfxPlayer.Play();
    }    
}
