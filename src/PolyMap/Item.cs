/*
 * A map item that holds the data used to save it and exposes public Action fields that other code
 * can invoke or subscribe to. It switches between the editor, play and paused states. Reading data
 * copies the live position and additional components into the stored Data and returns the same
 * instance every time. SetState records the state, sets the active status of
 * componentsToDisableInPlayMode, then raises StateChangedAction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PolyMap
{
    public class Item : MonoBehaviour
    {
        [Serializable]
        public class Data
        {
            public int id;
            public string guid;
            public Vector2 position;
            public Quaternion rotation;
            public List<Component> additionalComponents = new List<Component>();
            public int additionalComponentCount;
        }

        /// <summary>
        /// One Data instance per item, reused by every read of data. Nothing in this class sets id,
        /// guid or rotation, so they keep whatever other code writes.
        /// </summary>
        private Data itemData = new Data();

        [SerializeField] private List<Component> additionalComponents = new List<Component>();
        [SerializeField] private List<Component> componentsToDisableInPlayMode = new List<Component>();

        public ItemClipCheck clipCheck;

        public bool allowEditing = true;
        public bool allowOnlyOne = false;
        public bool canDestroyWithMouseClick = true;
        public bool deselectOnMouseUp = false;
        public bool onlyEditAdditionalComponents = false;
        public bool useDataEditorSinglePage = false;

        public bool EditingAllowed { get => allowEditing; }

        /// <summary>
        /// Starts in Editor until SetState is called.
        /// </summary>
        public State currentState { get; private set; } = State.Editor;

        public Action<State> StateChangedAction;
        public Action ItemSelectedAction;
        public Action ItemDeselectedAction;
        public Action<Vector3> ItemMovedAction;
        public Action ItemMoveStartAction;
        public Action ItemMoveFinishAction;
        public Action ItemDataChangedAction;
        public Action<Item> ItemDuplicatedAction;
        public Action ItemCreatedAsDuplicateAction;
        public Action ItemCreatedFromButtonAction;
        public Action ItemCreatedFromJSONAction;
        public Action<Item> ItemDraggedOnTopAction;
        public Action ItemAboutToBeDestroyedAction;

        public Data data
        {
            get
            {
                // Copying into a Vector2 drops the z of the local position.
                itemData.position = transform.localPosition;
                // Assigns the list reference rather than a copy, so later changes to
                // additionalComponents show up in data returned earlier.
                itemData.additionalComponents = additionalComponents;
                itemData.additionalComponentCount = additionalComponents.Count;

                return itemData;
            }
        }

        public void SetState(State state)
        {
            currentState = state;

            // Passes true for both Editor and Paused, and false only for Play.
            PolyHelper.SetComponentListActiveStatus(componentsToDisableInPlayMode, state != State.Play);

            StateChangedAction?.Invoke(state);
        }
    }
}
