/*
 * Shows a notice when WorldPacker raises PackImportFailedAction, provided the static instance
 * exists and its GameObject is active. It waits two frame ends, then stays hidden while certain
 * other canvases are present. Subscribes in Awake and unsubscribes in OnDestroy. While shown it
 * holds focus, so a UICancel press hides it.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using Language;
using Rewired;
using UITransitions;
using UnityEngine;

#nullable disable
public class CommunityPackImportFailedNotification : MonoBehaviour
{
    private static CommunityPackImportFailedNotification instance;
    private Player player;
    private bool hasFocus;

    private void Awake()
    {
        CommunityPackImportFailedNotification.instance = this;
        this.player = ReInput.players.GetPlayer(0);
        WorldPacker.PackImportFailedAction += new System.Action<string>(CommunityPackImportFailedNotification.OnPackImportFail);
    }

    private void Update()
    {
        if (!this.hasFocus || !this.player.GetButtonDown("UICancel"))
            return;
        this.Hide();
    }

    private void OnDestroy()
    {
        WorldPacker.PackImportFailedAction -= new System.Action<string>(CommunityPackImportFailedNotification.OnPackImportFail);
    }

    /// <summary>
    /// The string argument is not used; nothing happens when the instance is destroyed or its
    /// GameObject is inactive.
    /// </summary>
    private static void OnPackImportFail(string a)
    {
        if (!(bool) (Object) CommunityPackImportFailedNotification.instance || !CommunityPackImportFailedNotification.instance.gameObject.activeSelf)
            return;
        CommunityPackImportFailedNotification.instance.StartCoroutine(CommunityPackImportFailedNotification.instance.OnPackImportFailCoroutine());
    }

    private IEnumerator OnPackImportFailCoroutine()
    {
        CommunityPackImportFailedNotification packImportFailedNotification = this;
        yield return (object) new WaitForEndOfFrame();
        yield return (object) new WaitForEndOfFrame();
        packImportFailedNotification.HandlePackListUpdate();
    }

    /// <summary>
    /// Skips showing while an object named "Room Editor Toast Canvas" or
    /// "SimpleFileBrowserCanvas(Clone)" exists, or while "List Canvas" exists with a y position
    /// above 1000.
    /// </summary>
    private void HandlePackListUpdate()
    {
        if ((Object) GameObject.Find("Room Editor Toast Canvas") || (Object) GameObject.Find("SimpleFileBrowserCanvas(Clone)") || !((Object) GameObject.Find("List Canvas") == (Object) null) && (double) GameObject.Find("List Canvas").transform.position.y > 1000.0)
            return;
        this.Show();
    }

    /// <summary>
    /// Show and Hide pair the UIMovement transition with the focus flag that Update checks.
    /// </summary>
    public void Show()
    {
        this.GetComponent<UIMovement>().Open(false, false);
        this.hasFocus = true;
    }

    public void Hide()
    {
        this.GetComponent<UIMovement>().Close(false, false);
        this.hasFocus = false;
    }
}
