using UnityEngine;
using UnityEngine.EventSystems;

namespace DialogBoxUtility {

	/// <summary>
	/// SCRIPT.
	/// Passes a pointer press on to the parent dialog box.
	/// </summary>
	public class DialogBoxButton : MonoBehaviour, IPointerDownHandler {

		private enum ButtonAction { Confirm, Deny }

		private DialogBox parentBox;

		[SerializeField] private ButtonAction action;

		private void Start() {
			parentBox = transform.GetComponentInParent<DialogBox>();
		}

		public void OnPointerDown(PointerEventData data) {
			switch (action) {
				case ButtonAction.Confirm:
					parentBox.Confirm();
					break;
				case ButtonAction.Deny:
					parentBox.Deny();
					break;
			}
		}
	}
}
