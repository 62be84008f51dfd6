/*
 * A short-lived overlay that, on Enter or a call to TakeScreenshot, takes a world-pack screenshot
 * through the room editor, presses the editing-mode toggle one frame later, saves the room the
 * next frame and destroys itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PackScreenshot : MonoBehaviour
{

    [SerializeField]
    private GameObject topNotice;

    [SerializeField]
    private GameObject topNoticeMobile;

    void Awake()
    {
        // The mobile notice is destroyed as soon as this object wakes.
        Destroy(topNoticeMobile);
    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Return))
        {
            TakeScreenshot();
        }
    }

    public void TakeScreenshot()
    {
        StartCoroutine(TakeScreenshotCoroutine());
    }

    private IEnumerator TakeScreenshotCoroutine()
    {
        GameObject.Find("Room Editor Canvas(Clone)").GetComponent<RoomEditor>().TakeScreenshotForWorldPack(0f);
        yield return new WaitForEndOfFrame();
        GameObject.Find("Toggle Editing Mode Button").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        yield return new WaitForEndOfFrame();
        GameObject.Find("Room Editor Canvas(Clone)").GetComponent<RoomEditor>().SaveRoomButton();
        Destroy(gameObject);
        yield break;
    }
}
