/*
 * A menu with two ways to set a world pack's cover image: capture it from the editor or pick a
 * .jpg or .png file. The capture route toggles editing mode, spawns the PackScreenshot overlay,
 * and closes room settings and this menu. The file route stores the file's bytes in
 * RoomEditor.storedPackScreenshot, resizes them a frame later, closes the menu and saves the room.
 */
using SimpleFileBrowser;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UITransitions;
using UnityEngine;
using UnityEngine.UI;

public class PackScreenshotMenu : MonoBehaviour
{
	[SerializeField]
	private UIMovement UIMovement;

	[SerializeField]
	private GameObject packScreenshotUIPrefab;

	private GameObject packScreenshotUI;

	private void Start()
	{
		UIMovement.Open(false, false);
	}

	public void TakeScreenshotButton()
	{
		UIAudio.PlayAudio(UIAudio.Effect.PrimaryClick);

		GameObject.Find("Room Editor Canvas(Clone)").GetComponent<RoomEditor>().ToggleEditingMode();
		packScreenshotUI = GameObject.Instantiate(packScreenshotUIPrefab);

        GameObject.Find("Room Settings Close Button").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		CloseButton();
	}

	public void SetCustomImageButton()
    {
		UIAudio.PlayAudio(UIAudio.Effect.PrimaryClick);

		StartCoroutine(SetCustomImageCoroutine());
	}

	private IEnumerator SetCustomImageCoroutine()
    {
		FileBrowser.SetFilters(false, new FileBrowser.Filter("IMAGE", new string[]
		{
				".jpg",
				".png"
		}));
		yield return FileBrowser.WaitForLoadDialog(false, string.Empty, Language.UILanguage.CurrentLanguage.GENERIC_UIACTION_LOAD, Language.UILanguage.CurrentLanguage.GENERIC_UIACTION_LOAD);
		// A cancelled or failed file dialog stops here, leaving the menu open and nothing stored.
		if (!FileBrowser.Success)
		{
			yield break;
		}
		RoomEditor.storedPackScreenshot = File.ReadAllBytes(FileBrowser.Result);
		yield return new WaitForEndOfFrame();
		RoomEditor.instance.ResizeStoredPackScreenshot();
		CloseButton();
		GameObject.Find("Room Editor Canvas(Clone)").GetComponent<RoomEditor>().SaveRoomButton();
		yield break;
	}

	public void CloseButton()
	{
		StartCoroutine(CloseCoroutine());
	}

	private IEnumerator CloseCoroutine()
	{
		UIAudio.PlayAudio(UIAudio.Effect.NegativeClick);
		UIMovement.Close(false, false);
		// The object is destroyed one second after the close movement starts.
		yield return new WaitForSeconds(1f);
		Destroy(gameObject);
		yield break;
	}
}
