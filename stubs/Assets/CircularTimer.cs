// Stand-in for the store asset CircularTimer: a countdown that fills an image as its time goes.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CircularTimer : MonoBehaviour
{
    public float duration = 10f;
    public Image fillImage;
    public UnityEvent didFinishedTimerTime = new UnityEvent();

    public float elapsed { get; private set; }
    public bool isRunning { get; private set; }

    public void StartTimer() => isRunning = true;

    public void PauseTimer() => isRunning = false;

    public void StopTimer()
    {
        isRunning = false;
        elapsed = 0f;
    }

    /// <summary>Shows the share of the duration that has gone.</summary>
    public void UpdateUI()
    {
        fillImage.fillAmount = duration <= 0f ? 1f : Mathf01(elapsed / duration);
    }

    static float Mathf01(float v) => v < 0f ? 0f : v > 1f ? 1f : v;

    void Update()
    {
        if (!isRunning) return;
        elapsed += Time.deltaTime;
        if (elapsed >= duration)
        {
            elapsed = duration;
            isRunning = false;
            UpdateUI();
            didFinishedTimerTime.Invoke();
            return;
        }
        UpdateUI();
    }
}
