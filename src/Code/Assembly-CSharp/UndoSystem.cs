using System.Collections.Generic;
using UnityEngine;
using PuzzleGame;
using PolyMap;
using System;

namespace UndoSystem
{
    // Class to store a single undoable action
    public class UndoAction
    {
        /// <summary>
        /// For moves, itemData[i] belongs to guidsOfAffectedItems[i]; the other types use index 0
        /// only.
        /// </summary>
        public UndoType type;
        public string[] guidsOfAffectedItems;
        public string[] itemData; // Shape point data is stored here
        public bool undoWithNext; // True when this undo action needs to be undone with the undo after (used for tracts!)
    }

    /// <summary>
    /// Keeps undo steps as a stack, and only while the editor is in Edit mode. Edits, moves and
    /// shape edits are snapshotted when they start and pushed only when they end with a real
    /// change.
    /// </summary>
    public class UndoManager : MonoBehaviour
    {
        // Private variables
        private List<UndoAction> actions = new List<UndoAction>();

        // Public variables
        public static Action UndidAction;
        public static Action<string> UndidItemCreationAction;
        public static Action<string> UndidItemDeletionAction;
        public static Action<string> UndidItemEditAction;
        public static Action<string,string> UndidItemMoveAction;
        public static Action<string,string> UndidShapeEditAction; // GUID, point data string (for a PointDataStorage of the shape edited)

        /// <summary>
        /// This flag is static and covers a single record. It is cleared only by a RecordUndoAction
        /// call made in Edit mode, or by a reset.
        /// </summary>
        public static bool IgnoreNextActionRecord; // Tell the undo manager to ignore the very next action (to prevent possible loops)

        // Private state
        UndoAction queuedMoveAction; // Used to save selected item positions before a move action
        UndoAction queuedEditAction; // Used to save a copy of an item BEFORE the user opens its editor
        UndoAction queuedShapeEditAction; // Same as above, but for shape point data
        bool queueUndoWithNext;

        private void OnEnable ()
        {
            ItemManager.ItemDestroyedAction += HandleItemDeletion;
            ItemManager.ItemCreatedByUserAction += HandleItemCreate;
            ItemManager.StartItemEdit += HandleItemEditStart;
            ItemManager.EndItemEdit += HandleItemEditEnd;
            ItemManager.ItemsMoveStartAction += HandleItemsMoveStart;
            ItemManager.ItemsMoveEndAction += HandleItemsMoveEnd;
            ItemManager.ShapeUpdateStartAction += HandleShapeEditStart; 
            ItemManager.ShapeUpdateEndAction += HandleShapeEditEnd;
            RoomEditor.EditorExitAction += ResetUndoActions;
            LoadRoomButton.ButtonActivatedAction += ResetUndoActions;
            CreateUI.CreatedAction += ResetUndoActions;
        }

        private void OnDisable()
        {
            ItemManager.ItemCreatedByUserAction -= HandleItemCreate;
            ItemManager.ItemDestroyedAction -= HandleItemDeletion;
            ItemManager.StartItemEdit -= HandleItemEditStart;
            ItemManager.EndItemEdit -= HandleItemEditEnd;
            ItemManager.ItemsMoveStartAction -= HandleItemsMoveStart;
            ItemManager.ItemsMoveEndAction -= HandleItemsMoveEnd;
            ItemManager.ShapeUpdateStartAction -= HandleShapeEditStart;
            ItemManager.ShapeUpdateEndAction -= HandleShapeEditEnd;
            RoomEditor.EditorExitAction -= ResetUndoActions;
            LoadRoomButton.ButtonActivatedAction -= ResetUndoActions;
            CreateUI.CreatedAction -= ResetUndoActions;
        }

        private void ResetUndoActions ()
        {
            actions.Clear();
            // Setting capacity to zero also drops the backing array, so old item strings are not
            // kept alive.
            actions.Capacity = 0;
            queuedMoveAction = null;
            queuedEditAction = null;
            IgnoreNextActionRecord = false;
            queueUndoWithNext = false;
        }

        public void HandleItemDeletion (Item item)
        {
            // Don't interact while we're not editing
            if (RoomEditor.CurrentMode != RoomEditor.EditorMode.Edit) return;

            // Record our undo step
            UndoAction action = new UndoAction {
                type = UndoType.ItemDelete,
                itemData = new string[] { ItemManager.GetStringFromItem(item) },
                undoWithNext = queueUndoWithNext
            };

            // Need to undo tract edit actions if we're deleting a tract that's also being given an input
            // We do this by setting queueUndoWithNext to true BEFORE we record our undo step, meaning that the step is recorded as "undo with next step".
            //  This tells the undo manager to undo this action AND the one that follows
            // In other words, if this step is an item delete that has a queueUndoWithNext of true, the step infront will also undo THIS step
            //  This is because queueUndoWithNext is saved at the time the action was recorded! Not at the time the action is to be undone
            queueUndoWithNext = false;
            if (item.data.id == 25) { // Tract
                // A Unity object converts to true when present. Only the next ItemDelete reads
                // this flag, so undoing that deletion also undoes this tract deletion beneath it.
                queueUndoWithNext = item.GetComponent<MovingItemLine>().currentMoveableItem;
            }

            // Record it!
            RecordUndoAction(action);
        }
        /// <summary>
        /// The guid lets undo find the created item and delete it again.
        /// </summary>
        public void HandleItemCreate (Item item)
        {
            // Don't interact while we're not editing
            if (RoomEditor.CurrentMode != RoomEditor.EditorMode.Edit) return;

            // Record our undo step
            UndoAction action = new UndoAction {
                type = UndoType.ItemCreate,
                guidsOfAffectedItems = new string[] { item.data.guid },
                itemData = new string[] { ItemManager.GetStringFromItem(item) }
            };

            // Record it!
            RecordUndoAction(action);
        }

        /// <summary>
        /// A second start before the matching end overwrites this snapshot.
        /// </summary>
        public void HandleItemEditStart (Item item)
        {
            // Don't interact while we're not editing
            if (RoomEditor.CurrentMode != RoomEditor.EditorMode.Edit) return;

            // Record our undo step
            UndoAction action = new UndoAction {
                type = UndoType.ItemEdit,
                guidsOfAffectedItems = new string[] { item.data.guid },
                itemData = new string[] { ItemManager.GetStringFromItem(item)}
            };

            // Save as queued
            queuedEditAction = action;
        }

        public void HandleItemEditEnd (Item item)
        {
            // Don't interact while we're not editing
            if (RoomEditor.CurrentMode != RoomEditor.EditorMode.Edit) return;

            // Check if we don't have a queued edit action
            if (queuedEditAction == null) return;

            // Check if our queued edit action isn't for this item
            if (queuedEditAction.guidsOfAffectedItems[0] != item.data.guid) return;

            // Record our queued edit
            RecordUndoAction(queuedEditAction);
            queuedEditAction = null;
        }

        /// <summary>
        /// For KeepAtOrigin shapes the points carry the placement, so their point data is saved
        /// instead of the item position.
        /// </summary>
        public void HandleItemsMoveStart (Item[] items)
        {
            // Don't interact while we're not editing
            if (RoomEditor.CurrentMode != RoomEditor.EditorMode.Edit) return;

            // Save our item data
            string[] guids = new string[items.Length];
            for (int i = 0; i < guids.Length; i++) {
                guids[i] = items[i].data.guid;
            }

            string[] itemData = new string[items.Length];
            for (int i = 0; i < guids.Length; i++) {
                if (items[i].gameObject.GetComponent<Shape>() && items[i].gameObject.GetComponent<Shape>().KeepAtOrigin) {
                    Shape shape = items[i].gameObject.GetComponent<Shape>();
                    PointDataStorage pointStorage = new PointDataStorage {
                        pointData = shape.pointData
                    };
                    itemData[i] = JsonUtility.ToJson(pointStorage);
                }
                else {
                    itemData[i] = JsonUtility.ToJson(items[i].data.position); // Yes, this is intentional - we're saving the data BEFORE we move it!
                }
            }

            // Record our undo step
            UndoAction action = new UndoAction {
                type = UndoType.ItemMove,
                guidsOfAffectedItems = guids,
                itemData = itemData
            };

            // Save as queued
            queuedMoveAction = action;
        }

        public void HandleItemsMoveEnd (Item[] items)
        {
            // Don't interact while we're not editing
            if (RoomEditor.CurrentMode != RoomEditor.EditorMode.Edit) return;

            // Check if we don't have a queued move action
            if (queuedMoveAction == null) return;

            // Check if our queued move action or input items don't have enough moveable items (they should match!)
            if (queuedMoveAction.guidsOfAffectedItems.Length == 0 || items.Length == 0) return;

            // Completely check if we should record this action
            for (int i = 0; i < queuedMoveAction.guidsOfAffectedItems.Length; i++) {
                // An index whose guid no longer lines up is skipped. If any item that does line up
                // is unchanged, the whole move is dropped and the snapshot stays queued.
                if (queuedMoveAction.guidsOfAffectedItems[i] != items[i].data.guid) continue;

                if (items[i].gameObject.GetComponent<Shape>() && items[i].gameObject.GetComponent<Shape>().KeepAtOrigin) {
                    Shape shape = items[i].gameObject.GetComponent<Shape>();
                    PointDataStorage pointStorage = new PointDataStorage {
                        pointData = shape.pointData
                    };
                    if (queuedMoveAction.itemData[i] == JsonUtility.ToJson(pointStorage)) {
                        return;
                    }
                }
                else if (queuedMoveAction.itemData[i] == JsonUtility.ToJson(items[i].data.position)) {
                    return;
                }
            }

            // Record our queued move edit
            RecordUndoAction(queuedMoveAction);
            queuedMoveAction = null;
        }

        /// <summary>
        /// pointData is the shape before the edit; it is serialised now so later changes to the
        /// list cannot alter the snapshot.
        /// </summary>
        public void HandleShapeEditStart (Item item, List<Point.StorableData> pointData)
        {
            // Don't interact while we're not editing
            if (RoomEditor.CurrentMode != RoomEditor.EditorMode.Edit) return;

            // Record shape point data
            Shape shape = item.GetComponent<Shape>();
            PointDataStorage pointStorage = new PointDataStorage {
                pointData = pointData
            };

            // Record our undo step
            UndoAction action = new UndoAction {
                type = UndoType.ShapeEdit,
                guidsOfAffectedItems = new string[] { item.data.guid },
                itemData = new string[] { JsonUtility.ToJson(pointStorage) }
            };

            // Save as queued
            queuedShapeEditAction = action;
        }

        public void HandleShapeEditEnd (Item item, List<Point.StorableData> pointData)
        {
            // Don't interact while we're not editing
            if (RoomEditor.CurrentMode != RoomEditor.EditorMode.Edit) return;

            // Check if we don't have a queued shape edit action
            if (queuedShapeEditAction == null) return;

            // Check if our queued edit action isn't for this item
            if (queuedShapeEditAction.guidsOfAffectedItems[0] != item.data.guid) return;

            // Check if our input point data is empty
            if (pointData.Count <= 0) return;

            // Check if the queued item's point data is the same as the input point data
            PointDataStorage pointStorage = new PointDataStorage {
                pointData = pointData
            };
            // Comparing the serialised JSON keeps an edit that ended where it started off the
            // stack.
            if (queuedShapeEditAction.itemData[0] == JsonUtility.ToJson(pointStorage)) return;

            // Record our queued edit
            RecordUndoAction(queuedShapeEditAction);
            queuedShapeEditAction = null;
        }

        public void RecordUndoAction (UndoAction action)
        {
            // Don't interact while we're not editing
            if (RoomEditor.CurrentMode != RoomEditor.EditorMode.Edit) return;

            // The flag is consumed only after the mode check passes, so a call made outside Edit
            // mode leaves it set.
            if (IgnoreNextActionRecord)
            {
                IgnoreNextActionRecord = false;
                return;
            }
            
            actions.Add(action);
        }

        /// <summary>
        /// Reverses the newest step and pops it. If that step has undoWithNext set, the step
        /// beneath it is undone too, recursively. UndidAction then fires once for each step undone,
        /// innermost first.
        /// </summary>
        public void UndoLastAction ()
        {
            // Don't interact while we're not editing
            if (RoomEditor.CurrentMode != RoomEditor.EditorMode.Edit) return;

            // Check if we even can undo anything
            if (actions.Count == 0) {
                RoomEditorToast.ShowToast(Language.UILanguage.CurrentLanguage.EDITOR_TOAST_UNDO_NOTHINGLEFT);
                return;
            }

            // Get last action
            UndoAction action = actions[actions.Count - 1];

            // Perform our action
            switch (action.type) {
                case UndoType.ItemDelete:
                    ItemManager.CreateItemsFromString(action.itemData[0], State.Editor);
                    RoomEditorToast.ShowToast(Language.UILanguage.CurrentLanguage.EDITOR_TOAST_UNDO_ITEMDELETE);
                    UndidItemDeletionAction?.Invoke(action.itemData[0]);
                    break;

                case UndoType.ItemCreate:
                    // If deleting the item reaches RecordUndoAction, this keeps the deletion from
                    // being pushed back as a new step.
                    IgnoreNextActionRecord = true;
                    ItemManager.DeleteItem(ItemManager.GetItemWithGUID(action.guidsOfAffectedItems[0]), false);
                    RoomEditorToast.ShowToast(Language.UILanguage.CurrentLanguage.EDITOR_TOAST_UNDO_ITEMCREATE);
                    UndidItemCreationAction?.Invoke(action.guidsOfAffectedItems[0]);
                    break;

                case UndoType.ItemEdit:
                    // The flag covers one record only, so it is set again before the re-create
                    // below.
                    IgnoreNextActionRecord = true;
                    ItemManager.DeleteItem(ItemManager.GetItemWithGUID(action.guidsOfAffectedItems[0]));
                    IgnoreNextActionRecord = true;
                    ItemManager.CreateItemsFromString(action.itemData[0], State.Editor);
                    RoomEditorToast.ShowToast(Language.UILanguage.CurrentLanguage.EDITOR_TOAST_UNDO_ITEMEDIT);
                    UndidItemEditAction?.Invoke(action.itemData[0]);
                    break;

                case UndoType.ItemMove:
                    ItemManager.DeselectAllItems();
                    // Undo looks up each item by guid, so an item removed since the move cannot be
                    // found here.
                    for (int i = 0; i < action.guidsOfAffectedItems.Length; i++) {
                        Item item = ItemManager.GetItemWithGUID(action.guidsOfAffectedItems[i]);
                        if (item.gameObject.GetComponent<Shape>() && item.gameObject.GetComponent<Shape>().KeepAtOrigin) {
                            Shape shape = item.gameObject.GetComponent<Shape>();
                            PointDataStorage pointStorage = new PointDataStorage();
                            pointStorage = JsonUtility.FromJson<PointDataStorage>(action.itemData[i]);
                            List<Point.StorableData> pointData = pointStorage.pointData;
                            shape.ReplacePointData(pointData.ToArray());
                            // Reselecting here lets the restored points be seen and edited
                            // straight away.
                            ItemManager.SelectItem(item, true, true);
                        }
                        else
                        {
                            // Other items are restored from their saved position JSON.
                            item.transform.position = JsonUtility.FromJson<Vector2>(action.itemData[i]);
                        }
                        UndidItemMoveAction?.Invoke(action.guidsOfAffectedItems[i], action.itemData[i]);
                    }
                    RoomEditorToast.ShowToast(Language.UILanguage.CurrentLanguage.EDITOR_TOAST_UNDO_ITEMMOVE);
                    break;

                case UndoType.ShapeEdit:
                {
                    ItemManager.DeselectAllItems();
                    Item itemGUID = ItemManager.GetItemWithGUID(action.guidsOfAffectedItems[0]);
                    Shape shape = itemGUID.gameObject.GetComponent<Shape>();

                    // Convert our point data string back and replace our shape's point data
                    PointDataStorage pointStorage = new PointDataStorage();
                    pointStorage = JsonUtility.FromJson<PointDataStorage>(action.itemData[0]);
                    List<Point.StorableData> pointData = pointStorage.pointData;
                    shape.ReplacePointData(pointData.ToArray());
                    RoomEditorToast.ShowToast(Language.UILanguage.CurrentLanguage.EDITOR_TOAST_UNDO_SHAPEEDIT);
                    ItemManager.SelectItem(itemGUID, true, true);
                    UndidShapeEditAction?.Invoke(action.guidsOfAffectedItems[0], action.itemData[0]);
                    break;
                }
            }

            // Remove from list
            actions.RemoveAt(actions.Count - 1);
            // Trimming capacity after every pop keeps the list from holding spare slots.
            actions.Capacity = actions.Count;

            // Handle undoing with next actions
            if (action.undoWithNext) {
                UndoLastAction();
            }

            UndidAction?.Invoke();
        }
    }
}
