/*
 * A singleton that polls Screen each frame: a new safe area is pushed to every registered
 * SafeArea, while a new orientation (on mobile only) or resolution raises
 * OnResolutionOrOrientationChanged. It also decides whether the screen counts as desktop-sized
 * from its physical diagonal.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class SafeAreasController : MonoBehaviour
{
    private List<SafeArea> m_safeAreas = new List<SafeArea>();
    public UnityEvent OnResolutionOrOrientationChanged = new UnityEvent();
    [SerializeField] private bool m_isDesktop;
    
    private ScreenOrientation m_lastOrientation = ScreenOrientation.LandscapeLeft;
    private Vector2 m_lastResolution = Vector2.zero;
    private Rect m_lastSafeArea = Rect.zero;

    private bool m_screenChangeVarsInitialized = false;

    private const float BIG_SCREEN_SIZE_TRESHOLD = 6.9f;

    public static SafeAreasController Instance { get; private set; }
    public List<SafeArea> SafeAreas => m_safeAreas;
    /// <summary>
    /// When Screen.dpi is 0, the serialized m_isDesktop is used instead of measuring the screen.
    /// </summary>
    public bool IsDesktop => Screen.dpi > 0 ? IsBigScreen() : m_isDesktop;
    public Rect SafeArea => Screen.safeArea;

    void Awake()
    {
        Instance = this;

        Initialize();
    }

    private void Initialize()
    {
        // The flag stops a second Initialize from overwriting the remembered values;
        // SafeAreaChanged still runs each time, reaching only areas already registered.
        if (!m_screenChangeVarsInitialized)
        {
            m_lastOrientation = Screen.orientation;
            m_lastResolution.x = Screen.width;
            m_lastResolution.y = Screen.height;
            m_lastSafeArea = Screen.safeArea;
            m_screenChangeVarsInitialized = true;
        }

        SafeAreaChanged();
    }

    void Update()
    {
        // OrientationChanged also records the resolution, so the resolution check below won't
        // raise the event a second time in the same frame.
        if (Application.isMobilePlatform && Screen.orientation != m_lastOrientation)
        {
            OrientationChanged();
        }

        if (Screen.safeArea != m_lastSafeArea)
        {
            SafeAreaChanged();
        }

        if (Screen.width != m_lastResolution.x || Screen.height != m_lastResolution.y)
        {
            ResolutionChanged();
        }
    }

    private void OrientationChanged()
    {
        m_lastOrientation = Screen.orientation;
        m_lastResolution.x = Screen.width;
        m_lastResolution.y = Screen.height;
        OnResolutionOrOrientationChanged.Invoke();
    }

    private void ResolutionChanged()
    {
        m_lastResolution.x = Screen.width;
        m_lastResolution.y = Screen.height;

        OnResolutionOrOrientationChanged.Invoke();
    }

    private void SafeAreaChanged()
    {
        m_lastSafeArea = Screen.safeArea;

        for (int i = 0; i < m_safeAreas.Count; i++)
        {
            m_safeAreas[i].ApplySafeArea();
        }
    }

    public bool IsBigScreen()
    {
        // E.g. 1080 by 2340 pixels at 440 dpi is about 2.45 by 5.32 inches, a diagonal near 5.86,
        // under 6.9, so not big.
        float width_inches = Screen.width / Screen.dpi;
        float height_inches = Screen.height / Screen.dpi;
        float diagonal_inches = Mathf.Sqrt(width_inches * width_inches + height_inches * height_inches);

        return diagonal_inches > BIG_SCREEN_SIZE_TRESHOLD;
    }
}
