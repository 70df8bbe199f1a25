using UnityEngine;
using UnityEngine.UI;

public class FPSDisplay : MonoBehaviour
{
    float deltaTime;

    void Update()
    {
        // Smooth delta time over frames
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
    }

    void OnGUI()
    {
        // Drawn only in debug mode, though the average keeps updating in Update either way.
        if (!Utility.instance.DEBUG_MODE)
        {
            return;
        }

        int w = Screen.width, h = Screen.height;

        GUIStyle style = new GUIStyle();

        Rect rect = new Rect(
            10, // x position (10 pixels from the left)
            10, // y position (10 pixels from the top)
            w, // width
            h * 2 / 100 // height (2% of the screen height)
        );

        style.alignment = TextAnchor.UpperLeft;
        // Font size is 4% of screen height, e.g. 43 px at 1080; the integer division truncates.
        style.fontSize = h * 2 / 50;
        style.normal.textColor = Color.white;

        float msec = deltaTime * 1000.0f;
        // The FPS shown is derived from the smoothed delta, so it lags sudden drops.
        float fps = 1.0f / deltaTime;

        string text = $"DEBUG MODE: {msec:0.0} ms ({fps:0.} FPS)";
        GUI.Label(rect, text, style);
    }
}
