/*
 * Shows the time left on an assigned round timer as minutes and seconds, and pulses the label's
 * size and colour in the last ten seconds. One scene instance registers itself in Awake and starts
 * hidden. Update reads the timer every frame, so AssignTimer must be called before ToggleTimer
 * turns the object on.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameTimer : MonoBehaviour
{
    public static GameTimer Instance;
    IRoundTimer roundTimer;

    public Text label;

    void Awake()
    {
        Instance = this;
        gameObject.SetActive(false);
    }

    void Update()
    {
        int mins = Mathf.FloorToInt(roundTimer.timeLeft / 60f);
        // Example: 75.9 seconds gives mins 1 and secs floor(15.9) = 15, shown as 1:15.
        int secs = Mathf.FloorToInt(roundTimer.timeLeft - mins * 60);

        label.text = string.Format("{0}:{1:00}", mins, secs);

        if (roundTimer.timeLeft < 10f && roundTimer.timeLeft > 0f)
        {
            // Maps the sine from -1..1 to 0..1, so the pulse repeats about every 0.63 seconds.
            float v = Mathf.Sin(roundTimer.timeLeft * 10f) * .5f + .5f;
            label.rectTransform.localScale = Vector3.Lerp(
                Vector3.one,
                Vector3.one * 1.25f,
                v
            );

            label.color = Color.Lerp(
                ColorSchemeManager.scheme.neutral, ColorSchemeManager.scheme.enemy,
                v
            );
        }
        else
        {
            // The accent colour marks the whole second whose truncated value is 60, from 60.0 up
            // to just under 61.
            label.color = ((int)roundTimer.timeLeft == 60) ? ColorSchemeManager.scheme.accent : ColorSchemeManager.scheme.neutral;
        }
    }

    /// <summary>
    /// Both static calls throw if no instance has run Awake yet.
    /// </summary>
    public static void AssignTimer(IRoundTimer timer)
    {
        if (Instance == null)
        {
            throw new System.NullReferenceException(
                $"GameTimer instance not initialized."
            );
        }

        Instance.roundTimer = timer;
    }

    public static void ToggleTimer(bool enable)
    {
        if (Instance == null)
        {
            throw new System.NullReferenceException(
                $"GameTimer instance not initialized."
            );
        }

        Instance.gameObject.SetActive(enable);
    }
}
