/*
 * Builds the world-pack screens: the share and upload screen, the playtest explanation, the pack
 * screenshot menus, the community level select with its item templates, and two import notices.
 * Build puts a manager and the notices into the running scene and hands the community level select
 * prefab to the existing LevelSelect component. The other public builders return new prefabs to
 * their callers. As in the menus, each controller is added with its named references first, and
 * only then are buttons bound to its methods. Some screens reuse one transform or button for
 * several fields.
 */
using Language;
using UITransitions;
using UnityEngine;
using UnityEngine.UI;
using static Host.Wire;

namespace Host
{
	/// <summary>World packs: the share screens, the pack image menus, the community level select and the import notices.</summary>
	public static class Packs
	{
		/// <summary>
		/// Creates a child object and returns the UIMovement made for it with both flags set.
		/// </summary>
		static UIMovement Panel(string name, Transform parent) => Movement(Obj(name, parent, true), true, true);

		/// <summary>
		/// Unlike Menus.Translated, this adds a UILanguageSetter with no key to a new label. It
		/// returns the setter, which is then passed to a screen component as a field.
		/// </summary>
		static UILanguageSetter Translated(string name, Transform parent) => Label(name, parent).gameObject.Add<UILanguageSetter>();

		/// <summary>
		/// levelSelect must carry a LevelSelect component, because its communityPacksScreenPrefab
		/// field is written at the end. gameUI and touchControls are only passed on to the
		/// community level select.
		/// </summary>
		public static void Build(Transform canvasManager, Transform managers, GameObject levelSelect, GameObject gameUI, GameObject touchControls)
		{
			Obj("World Packer", managers).Add<WorldPacker>();
			GameObject updated = Obj("Community Pack List Updated Screen", canvasManager, true);
			Movement(updated, true);
			CommunityPackListUpdatedScreen screen = updated.Add<CommunityPackListUpdatedScreen>("titleTranslation", Translated("Title", updated.transform),
				"messageTranslation", Translated("Message", updated.transform));
			Button("Open Pack List Button", updated.transform).onClick.AddListener(screen.OpenPackList);
			Button("Close Button", updated.transform).onClick.AddListener(screen.Hide);
			GameObject failed = Obj("Community Pack Import Failed Notification", canvasManager, true);
			Movement(failed, true);
			Label("Message", failed.transform);
			// The notification component is added inline so that its Hide can serve as the close
			// button's listener.
			Button("Close Button", failed.transform).onClick.AddListener(failed.Add<CommunityPackImportFailedNotification>().Hide);
			levelSelect.GetComponent<LevelSelect>().Set("communityPacksScreenPrefab", CommunityLevelSelect(levelSelect, gameUI, touchControls));
		}

		public static GameObject ShareUI()
		{
			GameObject prefab = Prefab("Share UI Canvas", true);
			Movement(prefab, true);
			Transform root = prefab.transform;
			UIMovement success = Panel("Success UI", root), fail = Panel("Fail UI", root), checks = Panel("Pack Failed Checks UI", root);
			UIMovement workshop = Panel("Workshop UI", root), workshopSuccess = Panel("Workshop Success UI", root), workshopFail = Panel("Workshop Fail UI", root);
			UIMovement uploading = Panel("Workshop Uploading UI", root);
			// These are three alternative button sets under the success panel: generic PC, Steam
			// and mobile. Only the PC and mobile sets get a button here.
			GameObject pc = Obj("PC Generic Buttons", success.transform, true), steam = Obj("PC Steam Buttons", success.transform, true), mobile = Obj("Mobile Buttons", success.transform, true);
			Toggle makePublic = Obj("Make Public Toggle", workshop.transform, true).AddComponent<Toggle>();
			// The global:: prefix is needed because inside Packs the bare name ShareUI resolves to
			// this method, not to the share component type.
			global::ShareUI share = prefab.Add<global::ShareUI>("successUI", success, "successUIMessage", Label("Message", success.transform), "failUI", fail,
				"packFailedChecksUI", checks, "packFailedChecksMessage", Label("Message", checks.transform), "pcGenericButtons", pc, "pcSteamButtons", steam, "mobileButtons", mobile,
				"workshopUI", workshop, "WORKSHOP_worldPackName", Obj("Name Input Field", workshop.transform, true).AddComponent<InputField>(),
				"WORKSHOP_worldPackDescription", Obj("Description Input Field", workshop.transform, true).AddComponent<InputField>(),
				"WORKSHOP_worldPackFeatureImageText", Label("Feature Image Text", workshop.transform), "WORKSHOP_makePublic", makePublic,
				"WORKSHOP_updateNote", Obj("Update Note Input Field", workshop.transform, true).AddComponent<InputField>(),
				"workshopSuccessUI", workshopSuccess, "workshopFailUI", workshopFail, "workshopFailMessage", Label("Message", workshopFail.transform),
				"workshopUploadingUI", uploading, "workshopUploadingMessage", Label("Message", uploading.transform), "workshopUploadingPercentage", Label("Percentage", uploading.transform));
			Button("Open Export Folder Button", pc.transform).onClick.AddListener(share.OpenExportFolder);
			Button("Share Button", mobile.transform).onClick.AddListener(share.ShareMobile);
			// Only the success, fail and failed-checks panels get a close button, and all three
			// call the same CloseButton. The workshop panels get none here.
			foreach (UIMovement panel in new[] { success, fail, checks })
				Button("Close Button", panel.transform).onClick.AddListener(share.CloseButton);
			return prefab;
		}

		public static GameObject PlaytestExplanation()
		{
			GameObject prefab = Prefab("Playtest Explanation Canvas", true);
			// The result of Movement is passed straight in as the component's uiMovement.
			PlaytestExplanationUI explanation = prefab.Add<PlaytestExplanationUI>("uiMovement", Movement(prefab, true));
			Label("Message", prefab.transform);
			Button("Start Playtest Button", prefab.transform).onClick.AddListener(explanation.StartPlaytest);
			Button("Close Button", prefab.transform).onClick.AddListener(explanation.Close);
			return prefab;
		}

		/// <summary>
		/// Builds two prefabs: a screenshot canvas whose button takes the shot, and the menu named
		/// by the caller that opens it. Each call builds a new screenshot canvas.
		/// </summary>
		public static GameObject ScreenshotMenu(string name)
		{
			GameObject screenshot = Prefab("Pack Screenshot Canvas", true);
			PackScreenshot take = screenshot.Add<PackScreenshot>("topNotice", Label("Top Notice", screenshot.transform).gameObject,
				"topNoticeMobile", Label("Top Notice Mobile", screenshot.transform).gameObject);
			Button("Pack Screenshot Button", screenshot.transform).onClick.AddListener(take.TakeScreenshot);
			GameObject prefab = Prefab(name, true);
			PackScreenshotMenu menu = prefab.Add<PackScreenshotMenu>("UIMovement", Movement(prefab, true), "packScreenshotUIPrefab", screenshot);
			Button("Take Screenshot Button", prefab.transform).onClick.AddListener(menu.TakeScreenshotButton);
			Button("Set Custom Image Button", prefab.transform).onClick.AddListener(menu.SetCustomImageButton);
			Button("Close Button", prefab.transform).onClick.AddListener(menu.CloseButton);
			return prefab;
		}

		static GameObject CommunityLevelSelect(GameObject levelSelect, GameObject gameUI, GameObject touchControls)
		{
			GameObject prefab = Prefab("Community Level Select Screen Canvas", true);
			Movement(prefab, false);
			GameObject panel = Obj("Community Level Select Screen", prefab.transform, true);
			Movement(panel, false);
			Button close = Button("Close Community Level Select Button", panel.transform);
			// Scroll View, Viewport and Content are nested. The content serves as world parent,
			// view parent and content transform at once.
			GameObject viewport = Obj("Viewport", Obj("Scroll View", panel.transform, true).transform, true);
			RectTransform content = Obj("Content", viewport.transform, true).GetComponent<RectTransform>();
			GameObject notice = Obj("No Community Maps Notice", prefab.transform, true);
			// inbox, inboxNames and the openInbox fields share one order: PC, Steam, Android. All
			// three buttons call the same OpenInbox.
			UIMovement[] inbox = new UIMovement[3];
			string[] inboxNames = { "Open Inbox PC Button", "Open Inbox Steam Button", "Open Inbox Android Button" };
			for (int i = 0; i < 3; i++) inbox[i] = Movement(Button(inboxNames[i], prefab.transform).gameObject, false, true);
			// The list prefab is built with null arguments and then pointed at this level select.
			GameObject list = Editor.ListPrefab(null, null);
			list.GetComponent<ListUI>().Set("levelSelectPrefab", levelSelect);
			// The close button also serves as the recovery button, and its movement is created
			// inline here. The scroll curve is linear from (0,0) to (1,1), an identity mapping.
			CommunityLevelSelect select = prefab.Add<CommunityLevelSelect>("gameUIPrefab", gameUI, "touchControlsPrefab", touchControls, "levelSelectPrefab", levelSelect,
				"listUIPrefab", list, "templateButton", RoomButton(), "templateWorldTitle", WorldTitle(), "packInfoTemplate", PackInfo(), "worldParent", content.transform,
				"recoveryButton", close, "viewParent", content.transform, "contentTransform", content, "scrollCurve", AnimationCurve.Linear(0, 0, 1, 1),
				"closeCommunityLevelSelectButton", Movement(close.gameObject, false, true), "loadingWorkshopItems", Panel("Loading Workshop Items", prefab.transform),
				"noCommunityMapsNotice", Movement(notice, true, true), "noCommunityMapsNoticeText", Translated("Text", notice.transform),
				"openInboxPC", inbox[0], "openInboxSteam", inbox[1], "openInboxAndroid", inbox[2]);
			close.onClick.AddListener(select.CloseButton);
			// GetComponent<Button> finds the button because each movement was made on the button's
			// own object.
			foreach (UIMovement m in inbox) m.GetComponent<Button>().onClick.AddListener(select.OpenInbox);
			return prefab;
		}

		/// <summary>
		/// Template for one room entry: background image, text, and a Button whose click calls
		/// Activate on a LevelSelectButton with autoPath off.
		/// </summary>
		static GameObject RoomButton()
		{
			GameObject prefab = Prefab("Community Room Button", true);
			Obj("Background", prefab.transform, true).AddComponent<Image>();
			Label("Text", prefab.transform);
			prefab.AddComponent<Image>();
			Button button = prefab.AddComponent<Button>();
			button.onClick.AddListener(prefab.Add<LevelSelectButton>("autoPath", false).Activate);
			return prefab;
		}

		static GameObject WorldTitle()
		{
			GameObject prefab = Prefab("Community World", true);
			Obj("Background", prefab.transform, true).AddComponent<Image>();
			Label("Text", Obj("Title", prefab.transform, true).transform);
			return prefab;
		}

		/// <summary>
		/// Like WorldTitle, plus separate worlds and rooms labels.
		/// </summary>
		static GameObject PackInfo()
		{
			GameObject prefab = Prefab("Community Pack Info", true);
			Obj("Background", prefab.transform, true).AddComponent<Image>();
			Label("Text", Obj("Title", prefab.transform, true).transform);
			Label("Worlds", prefab.transform);
			Label("Rooms", prefab.transform);
			return prefab;
		}
	}
}
