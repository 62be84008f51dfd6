/*
 * Drives the share screen: one live instance, reached through static methods, opens and closes the
 * success, failure, failed-check, workshop and upload panels, fills their text from the current UI
 * language, and opens the import and export folders. Start makes sure a "Custom" folder exists
 * under persistent data. Close takes effect only once, guarded by the closing flag: it closes
 * every panel and destroys the screen a second later.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UITransitions;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Math = System.Math;

public class ShareUI : MonoBehaviour
{
    /// <summary>
    /// Every static method dereferences this, so each one needs a live ShareUI to have run Start or
    /// OnEnable.
    /// </summary>
    public static ShareUI instance;
    
    private Rewired.Player player;
    /// <summary>
    /// Set on the first Close, so repeated calls don't retrigger the transitions or schedule the
    /// destroy again.
    /// </summary>
    private bool closing;
    
    [SerializeField] private UIMovement successUI;
    [SerializeField] private Text successUIMessage;
    [SerializeField] private UIMovement failUI;

    [SerializeField] private UIMovement packFailedChecksUI;
    [SerializeField] private Text packFailedChecksMessage;
    
    [SerializeField] private GameObject pcGenericButtons;
    [SerializeField] private GameObject pcSteamButtons;
    [SerializeField] private GameObject mobileButtons;
    
    [SerializeField] private UIMovement workshopUI;
    [SerializeField] private InputField WORKSHOP_worldPackName;
    [SerializeField] private InputField WORKSHOP_worldPackDescription;
    [SerializeField] private Text WORKSHOP_worldPackFeatureImageText;
    [SerializeField] public Toggle WORKSHOP_makePublic;
    [SerializeField] public InputField WORKSHOP_updateNote;
    /// <summary>
    /// Holds the path picked in the file browser, and stays empty until a pick succeeds.
    /// </summary>
    [SerializeField] private string WORKSHOP_worldPackFeatureImage = "";

    [SerializeField] private UIMovement workshopSuccessUI;
    
    [SerializeField] private UIMovement workshopFailUI;
    [SerializeField] private Text workshopFailMessage;
    
    [SerializeField] public UIMovement workshopUploadingUI;
    [SerializeField] private Text workshopUploadingMessage;
    [SerializeField] private Text workshopUploadingPercentage;
    
    private void Awake() {
        player = Rewired.ReInput.players.GetPlayer(0);
    }

    private void Start() {
        // Assigned here and in OnEnable, so static calls reach the most recently enabled screen.
        instance = this;
        
        // Initialise Custom directory if it doesn't exist
        var customDir = Path.Combine(Application.persistentDataPath, "Custom");
        if (!Directory.Exists(customDir))
        {
            Debug.Log("'Custom' directory doesn't exist. Creating it now.");
            Directory.CreateDirectory(customDir);
        }
    }

    private void OnEnable() {
        instance = this;
    }

    public void OpenButton() {
        Open();
    }
    
    public static void Open() {
        instance.GetComponent<UIMovement>().Open(false);
    }

    public void CloseButton() {
        Close();
        UIAudio.PlayAudio(UIAudio.Effect.NegativeClick);
    }
    
    public static void Close() {
        if (instance.closing)
            return;
        instance.closing = true;
        
        // The destroy is scheduled first, and its one-second delay leaves time for the close
        // transitions below.
        Destroy(instance.gameObject, 1f);
        
        instance.GetComponent<UIMovement>().Close(false);
        instance.successUI.Close(false);
        instance.failUI.Close(false);
        instance.workshopUI.Close(false);
        instance.workshopFailUI.Close(false);
        instance.workshopSuccessUI.Close(false);
        instance.workshopUploadingUI.Close(false);
        instance.packFailedChecksUI.Close(false);
    }

    public static void ShowSuccessUI() {
        instance.successUI.gameObject.SetActive(true);
        instance.successUI.Open(false);
        // All three button groups are hidden first, then only the PC generic group is shown along
        // with its matching message.
        instance.pcGenericButtons.SetActive(false);
        instance.pcSteamButtons.SetActive(false);
        instance.mobileButtons.SetActive(false);

        instance.successUIMessage.text = Language.UILanguage.CurrentLanguage.SHARESCREEN_SUCCESS_MESSAGE_PCGENERIC;
        instance.pcGenericButtons.SetActive(true);
    }

    public void OpenImportFolder() {
        UIAudio.PlayAudio(UIAudio.Effect.SecondaryClick);
        Process.Start(Path.Combine(Application.persistentDataPath, "Inbox"));
    }

    public void OpenExportFolder() {
        UIAudio.PlayAudio(UIAudio.Effect.SecondaryClick);
        Application.OpenURL("file://" + Path.Combine(Application.persistentDataPath, WorldPacker.packDirectory, WorldPacker.exportDirectory));
    }
    #region Steam Specific Methods
    public void OpenWorkshopUI()
    {
        workshopUI.gameObject.SetActive(true);
        workshopUI.Open(false);

        WORKSHOP_updateNote.gameObject.SetActive(true);
        WORKSHOP_makePublic.gameObject.SetActive(true);

        WORKSHOP_worldPackName.text = ShareRoomButton.lastSharedName;
        WORKSHOP_worldPackDescription.text = "";
        WORKSHOP_updateNote.text = "";
        
        // An empty lastSharedSteamID means a new upload: the description is editable, the update
        // note is hidden, and the label reads "add". Otherwise it is an update: the note is shown,
        // the description is hidden, and the label reads "update". The public toggle starts on in
        // both cases.
        if (ShareRoomButton.lastSharedSteamID == "") {
            WORKSHOP_updateNote.gameObject.SetActive(false);
            WORKSHOP_worldPackDescription.gameObject.SetActive(true);
            WORKSHOP_makePublic.isOn = true;
            UpdateWorkshopFeatureImageText(Language.UILanguage.CurrentLanguage.SHARESCREEN_WORKSHOP_FEATUREIMAGE_BUTTON_ADD);
        } else {
            WORKSHOP_makePublic.gameObject.SetActive(true);
            WORKSHOP_worldPackDescription.gameObject.SetActive(false);
            WORKSHOP_makePublic.isOn = true;
            UpdateWorkshopFeatureImageText(Language.UILanguage.CurrentLanguage.SHARESCREEN_WORKSHOP_FEATUREIMAGE_BUTTON_UPDATE);
        }
    }

    public void OpenWorkshopFeatureImagePicker() {
        UIAudio.PlayAudio(UIAudio.Effect.TertiaryClick);
        StartCoroutine(OpenWorkshopFeatureImagePickerCoroutine());
    }
    public System.Collections.IEnumerator OpenWorkshopFeatureImagePickerCoroutine() {
        // Only jpg, png and gif files are listed. A cancelled dialog keeps the previous image path
        // and label.
        SimpleFileBrowser.FileBrowser.SetFilters(false, new SimpleFileBrowser.FileBrowser.Filter("IMAGE", ".jpg", ".png", ".gif"));
        yield return SimpleFileBrowser.FileBrowser.WaitForLoadDialog(false, "", Language.UILanguage.CurrentLanguage.GENERIC_UIACTION_LOAD, Language.UILanguage.CurrentLanguage.GENERIC_UIACTION_LOAD);
        if (!SimpleFileBrowser.FileBrowser.Success) {
            yield break;
        }

        WORKSHOP_worldPackFeatureImage = SimpleFileBrowser.FileBrowser.Result;
        UpdateWorkshopFeatureImageText(Language.UILanguage.CurrentLanguage.SHARESCREEN_WORKSHOP_FEATUREIMAGE_BUTTON_CHANGE);

    }
    
    public void ShareToWorkshop() {
        UIAudio.PlayAudio(UIAudio.Effect.PrimaryClick);
    }
    #endregion

    #region Mobile Specific Methods
    public void ShareMobile() {
        UIAudio.PlayAudio(UIAudio.Effect.PrimaryClick);
        // Hands the last packed file to the native share sheet.
        new NativeShare().AddFile(ShareRoomButton.lastSharedPath).Share();
    }
    #endregion
    
    #region Shared Methods
    public static void ShowFailUI() {
        instance.failUI.gameObject.SetActive(true);
        instance.failUI.Open(false);
        // Each result panel also closes the uploading panel so it doesn't stay on screen behind
        // the result.
        ShareUI.HideWorkshopUploadingUI();
    }

	public static void ShowPlaytestFailUI(List<string> failedRooms, bool invalidProgression)
	{
        instance.packFailedChecksUI.gameObject.SetActive(true);
        instance.packFailedChecksUI.Open(false);
		string roomList = string.Empty;

		// Layout of the room list: a single room is shown alone, two to four rooms each get a
		// line, and more than four show the first three plus an "and others" line with the rest
		// counted. For example, 7 failed rooms list three names and an amount of 4.
		if (failedRooms.Count > 1 && failedRooms.Count <= 4) //Arbitrary limit can be changed however I recommend a max of 4 names so we don't need to wrap text or reduce text size
		{
			for (int i = 0; i < failedRooms.Count; i++)
			{
				roomList += failedRooms[i] + "\n";
			}
		}
		else if (failedRooms.Count == 1)
		{
			roomList += failedRooms[0];
		}
		else
		{
			for (int i = 0; i < 3; i++)
			{
				if (i < 2)
                {
					roomList += failedRooms[i] + "\n"; //First two rooms
				}
				else //At third element we give a count of how many rooms have failed
				{
					string resource = Language.UILanguage.CurrentLanguage.SHARESCREEN_CHECKSFAILED_LIST_ANDOTHERS;
                    resource = resource.Replace("%AMOUNT%", (failedRooms.Count - 3).ToString());

                    roomList += failedRooms[i] + "\n" + resource;
				}
			}
		}

        // A progression failure always uses its own texts. Otherwise the singular texts apply
        // unless more than one room failed, which switches to the plural texts at font size 32
        // instead of 35.
        string message = invalidProgression ? Language.UILanguage.CurrentLanguage.SHARESCREEN_PROGRESSIONFAILED_MESSAGE : Language.UILanguage.CurrentLanguage.SHARESCREEN_CHECKSFAILED_MESSAGE_SINGULAR;
        string explanation = invalidProgression ? Language.UILanguage.CurrentLanguage.SHARESCREEN_PROGRESSIONFAILED_MESSAGE_EXPLANATION : Language.UILanguage.CurrentLanguage.SHARESCREEN_CHECKSFAILED_MESSAGE_EXPLANATION_SINGULAR;

        if (failedRooms.Count > 1 && !invalidProgression)
        {
            instance.packFailedChecksMessage.fontSize = 32;
            message = Language.UILanguage.CurrentLanguage.SHARESCREEN_CHECKSFAILED_MESSAGE_MULTIPLE;
            explanation = Language.UILanguage.CurrentLanguage.SHARESCREEN_CHECKSFAILED_MESSAGE_EXPLANATION_MULTIPLE;
        }
        else
        {
            instance.packFailedChecksMessage.fontSize = 35;
        }

		instance.packFailedChecksMessage.text = message + "\n\n" + roomList + "\n\n" + explanation;

        ShareUI.HideWorkshopUploadingUI();
	}

	public static void ShowWorkshopSuccess() {
        instance.workshopSuccessUI.gameObject.SetActive(true);
        instance.workshopSuccessUI.Open(false);
        ShareUI.HideWorkshopUploadingUI();
    }

    public void OpenWorkshopPage() {
        UIAudio.PlayAudio(UIAudio.Effect.TertiaryClick);
    }
    
    public void OpenWorkshopHomePage() {
        UIAudio.PlayAudio(UIAudio.Effect.SecondaryClick);
    }
	
	public static void ShowWorkshopFail(string error = "", bool intro = true)
	{
        instance.workshopFailUI.gameObject.SetActive(true);
        instance.workshopFailUI.Open(false);
		
		instance.workshopFailMessage.text = Language.UILanguage.CurrentLanguage.SHARESCREEN_WORKSHOP_FAIL_GENERICMESSAGE;
		
        // An empty error shows only the generic message. With intro set, an error-start line is
        // placed before the error text.
        if (error != "") {
            if (intro) {
                instance.workshopFailMessage.text += "\n\n" + Language.UILanguage.CurrentLanguage.SHARESCREEN_WORKSHOP_FAIL_ERRORMESSAGESTART + "\n\n" + error;
            } else {
                instance.workshopFailMessage.text += "\n\n" + error;
            }
        }
		
		ShareUI.HideWorkshopUploadingUI();
	}
    #endregion

    #region Uploading UI
    public static void ShowWorkshopUploadingUI() {
        instance.workshopUploadingUI.gameObject.SetActive(true);
        instance.workshopUploadingUI.Open(false);
        // The message is cleared so text from an earlier upload doesn't show.
        instance.workshopUploadingMessage.text = "";
    }
    
    public static void HideWorkshopUploadingUI() {
        instance.workshopUploadingUI.Close(false);
    }
    
    public static void UpdateWorkshopUploadingMessage(string message) {
        instance.workshopUploadingMessage.text = message;
    }

    public static void UpdateWorkshopUploadingProgress(float value) {
        // Values are clamped above at 1 and scaled to a percentage rounded to two decimals: 0.5
        // shows "50%" and 1.7 shows "100%".
        if (value > 1)
            value = 1;
        instance.workshopUploadingPercentage.text = string.Format("{0}%", Math.Round(value * 100, 2));
    }
    
    public static void UpdateWorkshopFeatureImageText(string text) {
        instance.WORKSHOP_worldPackFeatureImageText.text = text;
    }
    #endregion
}
