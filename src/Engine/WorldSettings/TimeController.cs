/*
 * Controls Unity's global time scale and remembers the last multiplied scale, so UnFreezeTime
 * restores that scale after FreezeTime instead of returning to 1. MultiplyTimeScale and
 * ResetTimeScale also switch the main camera's FollowPlayer between slow-motion and default views,
 * so they need Camera.main to carry that component.
 */
using UnityEngine;

public class TimeController : MonoBehaviour
{
    private static float defaultTimeScale = 1.0f;
    private static float lastTimeScale = 1.0f;

    public static void FreezeTime()
    {
        Time.timeScale = 0.0f;
    }

    public static void UnFreezeTime()
    {
        Time.timeScale = lastTimeScale;
    }

    public static void MultiplyTimeScale(float multiplier)
    {
        lastTimeScale = defaultTimeScale * multiplier;
        Time.timeScale = lastTimeScale;
        if (multiplier < 1f)
        {
            Camera.main.GetComponent<FollowPlayer>().SwitchToSlowmoCamera();
        } else
        {
            Camera.main.GetComponent<FollowPlayer>().SwitchToDefaultCamera();
        }
        
    }

    public static void ResetTimeScale()
    {
        Camera.main.GetComponent<FollowPlayer>().SwitchToDefaultCamera();
        Time.timeScale = defaultTimeScale;
        lastTimeScale = defaultTimeScale;
    }
}
