/*
 * Counts down the level time and draws it. Update copies TotalTime from GameController every
 * frame. While running, it adds the real time since the previous frame to ElapsedTime, writes
 * whole remaining seconds to child 2 and scales child 0's width by the remaining fraction. The
 * static Instance returns the last instance that constructed or started.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimerController : MonoBehaviour {

    float ElapsedTime;
    float StartTime;

    private bool isRunning = true;
    static TimerController timer;
    public float Offset  = 0.2f;
    private TimerController()
    {
        isRunning = true;
        timer = this;

    }
    public bool IsRunning { get { return isRunning; } }

    public void Run()
    {
        isRunning = true;
        // Restarting the reference time here, and also in Stop, keeps the paused interval out of
        // ElapsedTime.
        StartTime = Time.timeSinceLevelLoad;
    }
    public void Stop()
    {
        isRunning = false;
        StartTime = Time.timeSinceLevelLoad;
    }

    public void SetTime(float time)
    {
        ElapsedTime = 0;
        // TotalTime is overwritten by GameController.TimeToFinish on the next Update.
        TotalTime = time;
    }
    public float GetRemainTime()
    {
        if (ElapsedTime >= TotalTime)
            return 0;
        return TotalTime - ElapsedTime;
    }
    public void SetRemainTime(float timeremain)
    {
        ElapsedTime = TotalTime - timeremain;
    }
    public float GetPercent()
    {
        if (ElapsedTime >= TotalTime)
            return 0;
        // Gives a fraction from 0 to 1. For example, 50 seconds elapsed of 200 returns 0.75.
        return (TotalTime - ElapsedTime) / TotalTime;
    }
    float TotalTime = 200;

    public static TimerController Instance
    {
        get
        {
            return timer;
        }
    }

    void Start()
    {
        timer = this;

    }
	// Update is called once per frame
	void Update () {
        TotalTime = GameController.Instance.TimeToFinish;

        if (IsRunning == false)
            return;

        if (ElapsedTime < TotalTime)
        {
            Transform bar = gameObject.transform.GetChild(0);
            ElapsedTime += Time.timeSinceLevelLoad - StartTime;

            float remainTime = TotalTime - ElapsedTime;

            StartTime = Time.timeSinceLevelLoad;

            Text text = gameObject.transform.GetChild(2).GetComponent<Text>();
            // The cast truncates, so 12.7 seconds shows as "12".
            text.text = ((int)remainTime).ToString();

            RectTransform rect = bar.GetComponent<RectTransform>();
            // For example, 50 seconds remaining of 200 scales the bar to a quarter of its width.
            rect.localScale = new Vector3(remainTime / TotalTime, 1);
        }
	
	}
}
