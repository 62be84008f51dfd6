/*
 * Runs the speedrun start countdown. It moves the camera to the spawn point, opens the panel, and
 * schedules "3", "2", "1" and "GO!" one second apart using realtime waits, which are not affected
 * by time scale. It also schedules a step at 3 seconds that re-enables the virtual camera and
 * reports the countdown as complete to speedrun mode.
 */
using UnityEngine;
using System.Collections;
using UITransitions;
using UnityEngine.UI;

public class SpeedrunStartCountdown : MonoBehaviour
{

	[SerializeField] private Text[] texts;
	[SerializeField] private UIMovement mainText;
	[SerializeField] private UIMovement textEffect;
	[SerializeField] private UIMovement background;
	
	public void Start() {
		Camera.main.GetComponent<FollowPlayer>().GoToSpawnpoint();
		gameObject.GetComponent<UIMovement>().Open(false);

		StartCoroutine(DisplayTextWithDelay("3", 0));
		StartCoroutine(DisplayTextWithDelay("2", 1));
		StartCoroutine(DisplayTextWithDelay("1", 2));
		StartCoroutine(DisplayTextWithDelay("GO!", 3));
		
		// The main text and background start closing half a second in, while the label effect
		// keeps replaying.
		Invoke(nameof(FadeOutMainText), 0.5f);
		
		StartCoroutine(OnCountdownComplete());

		Destroy(gameObject, 1.5f);
	}

	private IEnumerator DisplayTextWithDelay(string text, float delay) {
		yield return new WaitForSecondsRealtime(delay);
		DisplayText(text);
	}

	private void DisplayText(string text) {
		foreach (Text t in texts) {
			t.text = text;
		}

		// Closing instantly and then reopening restarts the effect transition for each new label.
		textEffect.Close(true);
		textEffect.Open(false);
	}

	private void FadeOutMainText() {
		mainText.Close(false);
		background.Close(false);
	}

	private IEnumerator OnCountdownComplete() {
		yield return new WaitForSecondsRealtime(3f);
		Camera.main.GetComponent<FollowPlayer>().ReEnableVirtualCamera();
		SpeedrunMode.OnCountdownComplete();
	}
}
