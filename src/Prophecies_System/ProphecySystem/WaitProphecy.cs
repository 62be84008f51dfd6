/*
 * Holds the duration of one wait step for the Prophet on the same item, editable through a data
 * editor slider. Its control buttons reorder or delete the step within the Prophet's prophecies
 * list.
 */
using PolyMap;
using UnityEngine;

namespace ProphecySystem {
	
    /// <summary>
    /// ITEM COMPONENT.
    /// Requests Prophet to wait for a duration.
    /// </summary>
    [DataEditorComponent("EDITOR_DATAEDITOR_PROPHECYSYSTEM_WAITPROPHECY_TITLE")]
    [DataEditorComponentControlButtons(new string[] {
        "MoveProphecyUp", "MoveProphecyDown", "DeleteProphecy"
    }, new string[] {
        "ARROW_UP", "ARROW_DOWN", "REMOVE"
    })]
	public class WaitProphecy : MonoBehaviour {
        [DataEditorSlider("EDITOR_DATAEDITOR_PROPHECYSYSTEM_PROPHECY_DURATION_SLIDER_LABEL", 0, 100, true, true, true, true)]
        public float duration;

        [IgnoreWhenSaving]
        public bool startNextAutomatically = true;

        // Moves the step by -1 from this component's own index in that list; MoveProphecyDown
        // moves it by +1.
        public void MoveProphecyUp() {
	        (GetComponent<Prophet>()).MoveProphecyInList((GetComponent<Prophet>()).prophecies.IndexOf(this), -1);
        }
		
		public void MoveProphecyDown() {
			(GetComponent<Prophet>()).MoveProphecyInList((GetComponent<Prophet>()).prophecies.IndexOf(this), 1);
		}
		
		public void DeleteProphecy() {
			(GetComponent<Prophet>()).DeleteProphecyFromList((GetComponent<Prophet>()).prophecies.IndexOf(this), true);
		}
	}
}
