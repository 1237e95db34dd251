/*
 * Plays a splash video into a 1080x1080 render texture shown through a RawImage. The image stays
 * disabled until the first decoded frame arrives, so an empty texture is never shown. Awake
 * creates the texture and starts preparing the video. RunSplashSequenceAsync waits for
 * preparation, plays, reveals the image on the first frame, and finishes when playback stops. Play
 * starts no new sequence while one is running.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class SplashScreenView : MonoBehaviour
{	
    [SerializeField]
    VideoPlayer _splashVideoPlayer;
    [SerializeField]
    RawImage _videoRawImage;

    RenderTexture _splashVideoRenderTexture;

    bool _playInProgress;
    /// <summary>
    /// This is set once by the frame-ready handler, which then unsubscribes and stops per-frame
    /// events, so it is never reset.
    /// </summary>
    bool _firstFrameReady;

    [ContextMenu(nameof(Play))]
    public void Play()
    {
        if(!_playInProgress)
            RunSplashSequenceAsync().Forget();
    }

    void Awake()
    {
        _splashVideoRenderTexture = new RenderTexture(1080, 1080, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);

        _videoRawImage.enabled = false;
        _videoRawImage.texture = _splashVideoRenderTexture;

        _splashVideoPlayer.targetTexture = _splashVideoRenderTexture;
        _splashVideoPlayer.sendFrameReadyEvents = true;
        _splashVideoPlayer.frameReady += OnFirstFrameReady;
        _splashVideoPlayer.Prepare();
    }

    void OnFirstFrameReady(VideoPlayer source, long frameIdx)
    {
        _firstFrameReady = true;
        _splashVideoPlayer.frameReady -= OnFirstFrameReady;
        _splashVideoPlayer.sendFrameReadyEvents = false;
    }

    void OnDestroy()
    {
        _splashVideoPlayer.frameReady -= OnFirstFrameReady;
        Destroy(_splashVideoRenderTexture);
    }

    public async UniTask RunSplashSequenceAsync()
    {
        _playInProgress = true;

        await UniTask.WaitForEndOfFrame(this);

        await UniTask.WaitUntil(() => _splashVideoPlayer.isPrepared);
        _splashVideoPlayer.Play();

        await UniTask.WaitUntil(() => _firstFrameReady);
        _videoRawImage.enabled = true;

        // Completes when isPlaying turns false, either at the end of the clip or when it is
        // stopped.
        await UniTask.WaitUntil(() => !_splashVideoPlayer.isPlaying);

        _playInProgress = false;
    }
}
