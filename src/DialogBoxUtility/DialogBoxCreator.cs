/*
 * Keeps the last started creator in a static field so that Create can spawn a dialog prefab under
 * it from anywhere. Create fails if no creator has run Start yet.
 */
using UnityEngine;

namespace DialogBoxUtility {

	/// <summary>
	/// SCRIPT.
	/// Spawns dialog boxes.
	/// </summary>
	public class DialogBoxCreator : MonoBehaviour {

		private static DialogBoxCreator instance;

		[SerializeField] private GameObject dialogBox;

		private void Start() {
			instance = this;
		}

		public static DialogBox Create(DialogBox.Type type, string title, string text, Color titleColor = default(Color), Color textColor = default(Color)) {
			GameObject box = Instantiate(instance.dialogBox, instance.transform);

			// default(Color) is transparent black, so passing transparent black explicitly also
			// gives white.
			if (titleColor == default(Color)) {
				titleColor = Color.white;
			}
			if (textColor == default(Color)) {
				textColor = Color.white;
			}

			box.GetComponent<DialogBox>().SetBox(type, title, text, titleColor, textColor);
			return box.GetComponent<DialogBox>();
		}
	}
}
