using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The ride's clock: counts scaled time only between StartTimer and StopTimer and shows it.
/// </summary>
public class Timer : MonoBehaviour
{
    public static Timer Instance;
    public Text timerText;
    public float time;
    private bool running;

    void Awake()
    {
        Instance = this;
    }

    void Update()
    {
        if (running)
        {
            time += Time.deltaTime;
        }
        timerText.text = GetTimerPublic(time);
    }

    public void StartTimer()
    {
        running = true;
    }

    public void StopTimer()
    {
        running = false;
    }

    public void ResetTimer()
    {
        time = 0;
    }

    /// <summary>
    /// Minutes, seconds and hundredths, "mm:ss:ff": 83.456 gives "01:23:45".
    /// </summary>
    public static string GetTimerPublic(float time)
    {
        int hundredths = (int)(time * 100);
        return string.Format("{0:00}:{1:00}:{2:00}", hundredths / 6000, hundredths / 100 % 60, hundredths % 100);
    }
}
