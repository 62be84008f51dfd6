/*
 * Announces newly imported community packs. WorldPacker's PackListUpdatedAction carries a count,
 * and on non-Android platforms, with a non-zero count and an active instance, the panel is shown
 * after two end-of-frame waits unless another canvas is in the way. Title and message translation
 * keys are chosen for one pack versus several before the texts are refreshed. OpenPackList clicks
 * through other menus' buttons by object name to reach the community packs list.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using Language;
using Rewired;
using UITransitions;
using UnityEngine;
using UnityEngine.UI;

#nullable disable
public class CommunityPackListUpdatedScreen : MonoBehaviour
{
    private static CommunityPackListUpdatedScreen instance;
    private Player player;
    private bool hasFocus;
    [SerializeField]
    private UILanguageSetter titleTranslation;
    [SerializeField]
    private UILanguageSetter messageTranslation;

    private void Awake()
    {
        CommunityPackListUpdatedScreen.instance = this;
        this.player = ReInput.players.GetPlayer(0);
        WorldPacker.PackListUpdatedAction += new System.Action<int>(CommunityPackListUpdatedScreen.OnPackListUpdate);
    }

    private void Update()
    {
        if (!this.hasFocus || !this.player.GetButtonDown("UICancel"))
            return;
        this.Hide();
    }

    private void OnDestroy()
    {
        WorldPacker.PackListUpdatedAction -= new System.Action<int>(CommunityPackListUpdatedScreen.OnPackListUpdate);
    }

    /// <summary>
    /// Android, a count of 0, or a destroyed or inactive instance each skip the notice.
    /// </summary>
    private static void OnPackListUpdate(int amount)
    {
        if (Application.platform == RuntimePlatform.Android || amount == 0 || !(bool) (Object) CommunityPackListUpdatedScreen.instance || !CommunityPackListUpdatedScreen.instance.gameObject.activeSelf)
            return;
        CommunityPackListUpdatedScreen.instance.StartCoroutine(CommunityPackListUpdatedScreen.instance.OnPackListUpdateCoroutine(amount));
    }

    private IEnumerator OnPackListUpdateCoroutine(int amount)
    {
        CommunityPackListUpdatedScreen packListUpdatedScreen = this;
        yield return (object) new WaitForEndOfFrame();
        yield return (object) new WaitForEndOfFrame();
        packListUpdatedScreen.HandlePackListUpdate(amount);
    }

    /// <summary>
    /// Uses the same blocking checks as the import-failed notice. An amount of 1 picks the singular
    /// keys and any other value the multiple keys; UpdateText then refreshes both texts before the
    /// panel opens.
    /// </summary>
    private void HandlePackListUpdate(int amount)
    {
        if ((Object) GameObject.Find("Room Editor Toast Canvas") || (Object) GameObject.Find("SimpleFileBrowserCanvas(Clone)") || !((Object) GameObject.Find("List Canvas") == (Object) null) && (double) GameObject.Find("List Canvas").transform.position.y > 1000.0)
            return;
        if (amount == 1)
        {
            this.titleTranslation.key = "NEWCOMMUNITYPACKIMPORTED_SINGULAR_TITLE";
            this.messageTranslation.key = "NEWCOMMUNITYPACKIMPORTED_SINGULAR_MESSAGE";
        }
        else
        {
            this.titleTranslation.key = "NEWCOMMUNITYPACKIMPORTED_MULTIPLE_TITLE";
            this.messageTranslation.key = "NEWCOMMUNITYPACKIMPORTED_MULTIPLE_MESSAGE";
        }
        this.titleTranslation.UpdateText();
        this.messageTranslation.UpdateText();
        this.Show();
    }

    /// <summary>
    /// Opens the panel through UIMovement and takes focus, so Update starts listening for UICancel.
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

    public void OpenPackList()
    {
        this.StartCoroutine(this.OpenPackListCoroutine());
    }

    /// <summary>
    /// Hides this panel. After 0.25 s it clicks the buttons named "Settings Close Button", "Editor
    /// Menu Close Button" and "List Close Button"; after another 0.25 s it clicks "Start Button",
    /// and after 0.5 s more "Community Packs Button". Each click has its own try, so a missing
    /// object skips only that step, and every wait uses scaled time.
    /// </summary>
    private IEnumerator OpenPackListCoroutine()
    {
        CommunityPackListUpdatedScreen packListUpdatedScreen = this;
        packListUpdatedScreen.Hide();
        yield return (object) new WaitForSeconds(0.25f);
        try
        {
            GameObject.Find("Settings Close Button").GetComponent<Button>().onClick?.Invoke();
        }
        catch
        {
        }
        try
        {
            GameObject.Find("Editor Menu Close Button").GetComponent<Button>().onClick?.Invoke();
        }
        catch
        {
        }
        try
        {
            GameObject.Find("List Close Button").GetComponent<Button>().onClick?.Invoke();
        }
        catch
        {
        }
        yield return (object) new WaitForSeconds(0.25f);
        try
        {
            GameObject.Find("Start Button").GetComponent<Button>().onClick?.Invoke();
        }
        catch
        {
        }
        yield return (object) new WaitForSeconds(0.5f);
        try
        {
            GameObject.Find("Community Packs Button").GetComponent<Button>().onClick?.Invoke();
        }
        catch
        {
        }
    }
}
