/*
 * Counts frames against unscaled time and, about once a second, shows the count and the last
 * frame's time in milliseconds on the linked Text.
 */
using UnityEngine.UI;
using UnityEngine;
using DG.Tweening;

public class DisplayFPS : MonoBehaviour
{
    [SerializeField] private Text text;

    private float frames;
    private float timeElap;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        ++frames;
        timeElap += Time.unscaledDeltaTime;

        if (timeElap > 1.0f)
        {
            // Subtracting one second instead of resetting keeps the overshoot, so 1.02 s leaves
            // 0.02 s toward the next window.
            --timeElap;
            UpdateText();
            frames = 0;
        }

    }

    void UpdateText()
    {
        string strFormat = string.Format("FPS : {0}, FrameTime : {1:F2} ms", frames, Time.unscaledDeltaTime * 1000.0f);
        text.text = strFormat;
    }

}
