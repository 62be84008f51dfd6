/*
 * Builds the challenge toast straight into the scene and returns the explanation screen as a
 * prefab. Each method adds its component only after the children it references exist.
 */
using ChallengeSystem;
using UITransitions;
using UnityEngine;
using UnityEngine.UI;
using static Host.Wire;

namespace Host
{
	/// <summary>The challenge toast in the game scene and the challenge explanation screen that WorldChallengeButton opens.</summary>
	public static class Challenges
	{
		public static void Toast()
		{
			GameObject canvas = Obj("Challenge Toast Canvas", null, true);
			GameObject toast = Obj("Challenge Toast", canvas.transform, true);
			toast.AddComponent<Image>();
			Label("Text", toast.transform, "");
			Spinner spinner = Obj("Spinner", toast.transform, true).AddComponent<Spinner>();
			// The toast's text starts empty, and its single spinner turns at 40 around z and is
			// handed over inside an array.
			spinner.zRotationSpeed = 40f;
			canvas.Add<ChallengeToast>("toastMovement", toast.Add<UIMovement>(), "spinners", new[] { spinner }, "audioSource", canvas.Add<AudioSource>());
		}

		public static GameObject ExplanationScreen()
		{
			GameObject prefab = Prefab("Challenge Explanation Canvas", true);
			Text title = Label("Title", prefab.transform), description = Label("Description", prefab.transform);
			Button close = Button("Challenge Explanation Close Button", prefab.transform);
			ChallengeExplanationUI ui = prefab.Add<ChallengeExplanationUI>("uiMovement", prefab.Add<UIMovement>(), "title", title, "description", description);
			// Close is bound after the component is added, because the listener needs the
			// ChallengeExplanationUI instance.
			close.onClick.AddListener(ui.Close);
			return prefab;
		}
	}
}
