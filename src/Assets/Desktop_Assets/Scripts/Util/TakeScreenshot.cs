using UnityEngine;

// TakeScreenshot and TakeScreenshotInstance pretty much do the same thing, TakeScreenshot can be used for non-instanced buttons

public class TakeScreenshot : MonoBehaviour
{ 
    public static void Screenshot()
    {
        Debug.Log("Say cheese! :D");
        ScreenCapture.CaptureScreenshot("screenshot " + Random.Range(0, 10000000) + ".png", 3); 
        Debug.Log("Screenshot taken."); 
    }
}
