/*
 * Shows a pop-up with a title, a message and one of three button sets, then records which answer
 * was chosen. DialogBoxCreator spawns the box and calls SetBox, which instantiates the chosen
 * button prefab as a child. DialogBoxButton presses on that child call Confirm or Deny, which play
 * a click, store the result and start the close-and-destroy coroutine. Output stays None until one
 * of those two is called.
 */
using System.Collections;
using UITransitions;
using UnityEngine;
using UnityEngine.UI;

namespace DialogBoxUtility {

	/// <summary>
	/// SCRIPT.
	/// A pop-up box with a title, a message and buttons.
	/// </summary>
	[RequireComponent(typeof(UIMovement))]
	public class DialogBox : MonoBehaviour {

		public enum Type { Confirm, ConfirmOrDeny, Neutral }

		public enum Result { None, Yes, No }

		private static Color confirmColor = new Color(0.255f, 0.784f, 0.314f, 1f);
		private static Color denyColor = new Color(0.631f, 0.184f, 0.184f, 1f);

		[SerializeField] private Text titleText;
		[SerializeField] private Text messageText;

		[SerializeField] private GameObject confirmButton;
		[SerializeField] private GameObject confirmOrDenyButtons;
		[SerializeField] private GameObject neutralButton;

		[SerializeField] private float destructionTimer = 1.5f;

		/// <summary>
		/// Holds the raw Result value: 0 until answered, 1 after Confirm and 2 after Deny, matching
		/// the order of the Result enum.
		/// </summary>
		private int output;

		public static Color ConfirmColor {
			get {
				return confirmColor;
			}
		}

		public static Color DenyColor {
			get {
				return denyColor;
			}
		}

		public Result Output {
			get {
				return (Result)output;
			}
		}

		private void Start() {
			GetComponent<UIMovement>().Open(false, false);
		}

		public void SetBox(Type type, string title, string message, Color titleColor, Color messageColor) {
			titleText.text = title;
			messageText.text = message;
			titleText.color = titleColor;
			messageText.color = messageColor;

			switch (type) {
				case Type.Confirm:
					Instantiate(confirmButton, transform);
					break;
				case Type.ConfirmOrDeny:
					Instantiate(confirmOrDenyButtons, transform);
					break;
				case Type.Neutral:
					Instantiate(neutralButton, transform);
					break;
			}
		}

		private IEnumerator Close() {
			GetComponent<UIMovement>().Close(false, false);
			// The wait uses real time, so the box is destroyed destructionTimer seconds later even
			// while timeScale is zero; Output must be read before then.
			yield return new WaitForSecondsRealtime(destructionTimer);
			Destroy(gameObject);
		}

		public void Confirm() {
			UIAudio.PlayAudio(UIAudio.Effect.SecondaryClick);
			output = 1;
			StartCoroutine(Close());
		}

		public void Deny() {
			UIAudio.PlayAudio(UIAudio.Effect.NegativeClick);
			output = 2;
			StartCoroutine(Close());
		}
	}
}
