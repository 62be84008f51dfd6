/*
 * Links one prophecy entry to another placed item by its GUID, and when activated presses that
 * item's InteractableButton. Linking runs as a coroutine: it waits for the current left click to
 * be released, then for the next press, and takes the item under the mouse at that moment. After a
 * successful link or an unlink, DataEditor.EditItem is called again on this object's item. The
 * list buttons forward to the Prophet component on the same object, using this component's index
 * in its prophecies list.
 */
using UnityEngine;
using System.Collections;

namespace ProphecySystem {
    [DataEditorComponent("EDITOR_DATAEDITOR_PROPHECYSYSTEM_BUTTONPROPHECY_TITLE")]
    [DataEditorComponentControlButtons(
        new string[] { 
            "MoveProphecyUp", 
            "MoveProphecyDown", 
            "DeleteProphecy" 
        }, 
        new string[] { 
            "ARROW_UP", 
            "ARROW_DOWN", 
            "REMOVE" 
        })]
    public class ButtonProphecy : MonoBehaviour {
        // Holds the target's GUID. It is cleared at the start of every connect attempt, so a
        // failed attempt leaves no link.
        public string connectedButtonGUID = string.Empty;

        [DataEditorButton("EDITOR_DATAEDITOR_PROPHECYSYSTEM_BUTTONPROPHECY_BUTTON_CONNECTTOBUTTON_LABEL")]
        void ConnectToClickedButton() {
            StartCoroutine(ConnectToClickedButtonCoroutine());
        }

        IEnumerator ConnectToClickedButtonCoroutine() {
            connectedButtonGUID = string.Empty;

            // Selection stays off until the target click has been read, and it is turned back on
            // for both the success and the failure path.
            PolyMap.ItemManager.AllowSelecting = false;

            // Lets the press that triggered this editor button finish first; otherwise the
            // still-held button would pass the next wait at once.
            while (!Input.GetMouseButtonUp(0)) {
                yield return new WaitForEndOfFrame();
            }

            RoomEditorToast.ShowToast("EDITOR_DATAEDITOR_PROPHECYSYSTEM_BUTTONPROPHECY_BUTTON_TOAST_CONNECTTOBUTTONSTART");

            // Waits for the next press, not its release, and reads the item under the mouse in
            // that same frame.
            while (!Input.GetMouseButton(0)) {
                yield return new WaitForEndOfFrame();
            }

            PolyMap.Item connectedItem = PolyMap.ItemManager.GetProminentItemInFrontOfMouse();

            PolyMap.ItemManager.AllowSelecting = true;

            // Accepts only an item whose data id is 48. A null result or any other id shows the
            // failure toast and leaves the GUID empty.
            if (connectedItem && connectedItem.data.id == 48) {
                connectedButtonGUID = connectedItem.data.guid;
                RoomEditorToast.ShowToast("EDITOR_DATAEDITOR_PROPHECYSYSTEM_BUTTONPROPHECY_BUTTON_TOAST_CONNECTTOBUTTONEND");

                DataEditor.EditItem(GetComponent<PolyMap.Item>());
            }else {
                RoomEditorToast.ShowToast("EDITOR_DATAEDITOR_BUTTON_TOAST_CONNECTTOITEMFAIL");
            }
        }

        [DataEditorInverseConditional("connectedButtonGUID", "")]
        [DataEditorButton("EDITOR_DATAEDITOR_PROPHECYSYSTEM_BUTTONPROPHECY_BUTTON_DISCONNECTBUTTON_LABEL")]
        void DisconnectConnectedItem() {
            connectedButtonGUID = string.Empty;
            RoomEditorToast.ShowToast("EDITOR_DATAEDITOR_PROPHECYSYSTEM_BUTTONPROPHECY_BUTTON_TOAST_DISCONNECTBUTTON");

            DataEditor.EditItem(GetComponent<PolyMap.Item>());
        }

        // Resolves the linked item by GUID on every call instead of keeping a reference.
        public void Activate() {
            PolyMap.ItemManager.GetItemWithGUID(connectedButtonGUID).GetComponent<InteractableButton>().ButtonHit();
        }

        // A delta of -1 moves this entry one place toward the start of the Prophet's list; +1
        // moves it toward the end.
        public void MoveProphecyUp() {
            GetComponent<Prophet>().MoveProphecyInList(GetComponent<Prophet>().prophecies.IndexOf(this), -1);
        }

        public void MoveProphecyDown() {
            GetComponent<Prophet>().MoveProphecyInList(GetComponent<Prophet>().prophecies.IndexOf(this), 1);
        }

        public void DeleteProphecy() {
            GetComponent<Prophet>().DeleteProphecyFromList(GetComponent<Prophet>().prophecies.IndexOf(this), true);
        }
    }
}
