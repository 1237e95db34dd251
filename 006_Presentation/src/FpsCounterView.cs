/*
 * Counts frames over windows of at least half a second of unscaled time and draws the last rate as
 * colored text on a translucent black box.
 */
using UnityEngine;

public sealed class FpsCounterView : MonoBehaviour
{
    private float _elapsed;
    private int _frames;
    private int _fps;
    private GUIStyle _style;

    private void Update()
    {
        // Unscaled time keeps the reading correct when Time.timeScale changes.
        _elapsed += Time.unscaledDeltaTime;
        _frames += 1;

        if (_elapsed < 0.5f)
        {
            return;
        }

        // For example, 31 frames in 0.52 s gives 59.6, which rounds to 60.
        _fps = Mathf.RoundToInt(_frames / _elapsed);
        _elapsed = 0f;
        _frames = 0;
    }

    private void OnGUI()
    {
        _style ??= new GUIStyle(GUI.skin.label)
        {
            fontStyle = FontStyle.Bold,
            fontSize = 28
        };

        // Below 30 shows red, 30 to 54 shows yellow, and 55 or more shows green.
        _style.normal.textColor = _fps < 30
            ? Color.red
            : _fps < 55
                ? Color.yellow
                : Color.green;

        var rect = new Rect(20f, 60f, 130f, 36f);
        var previousColor = GUI.color;
        GUI.color = new Color(0f, 0f, 0f, 0.6f);
        GUI.DrawTexture(rect, Texture2D.whiteTexture);
        GUI.color = previousColor;
        GUI.Label(new Rect(rect.x + 8f, rect.y + 4f, rect.width, rect.height), $"{_fps} FPS", _style);
    }
}
