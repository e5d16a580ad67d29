/*
 * Smooths frame time each Update and draws it every GUI pass as yellow milliseconds and
 * frames-per-second text at the top left.
 */
using UnityEngine;

public class GuiFpsCounter : MonoBehaviour
{
    private float deltaTime;

    private void Update()
    {
        // Moves the average 10% toward the latest frame, e.g. 0.020 with a 0.030 frame gives
        // 0.021.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
    }

    private void OnGUI()
    {
        int w = Screen.width;
        int h = Screen.height;

        GUIStyle style = new GUIStyle();

        // Integer math: a 1080-pixel screen gives 21-pixel height and font.
        Rect rect = new Rect(0, 0, w, h * 2 / 100);
        style.alignment = TextAnchor.UpperLeft;
        style.fontSize = h * 2 / 100;
        style.normal.textColor = Color.yellow;
        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
        GUI.Label(rect, text, style);
    }
}
