/*
 * Makes an item the center of an orbit: items dragged onto it join the orbit, and in play they
 * rotate around it. Membership is kept in three index-aligned lists: resolved items, their GUIDs
 * (the saved part), and one connection line each; every add or remove changes all three at the
 * same index. The items are looked up again from the GUIDs on start, on map load and on each
 * switch between play and edit mode, and entries whose item is gone are pruned in LateUpdate.
 * Editor moves, undo and duplication carry the orbiting items along with the center.
 */
using System.Collections.Generic;
using PolyMap;
using RoomEditorLib;
using UndoSystem;
using UnityEngine;

[DataEditorComponent("EDITOR_DATAEDITOR_ITEMORBIT_TITLE")]
public class ItemOrbit : MonoBehaviour {
	/// <summary>
	/// True only in Play state, as set by CheckState; it gates both motion and sound.
	/// </summary>
	private bool active;

	private List<Item> orbitingItems = new List<Item>();

	/// <summary>
	/// Saved list that is resolved into orbitingItems.
	/// </summary>
	[SerializeField] private List<string> orbitingItemGUIDs = new List<string>();

	[IgnoreWhenSaving, SerializeField] private AudioSource audioSource;

	[IgnoreWhenSaving, SerializeField] private List<LineRenderer> lineRenderers = new List<LineRenderer>();

	[IgnoreWhenSaving, SerializeField] private GameObject lineRendererPrefab;

	[IgnoreWhenSaving, SerializeField] private SpriteRenderer editorGuideSprite;

	[IgnoreWhenSaving, SerializeField] private GameObject editorGuideParticles;

	[DataEditorToggle("EDITOR_DATAEDITOR_ITEMORBIT_LOCKORBITINGITEMROTATION_TOGGLE_LABEL")]
	public bool lockOrbitingItemRotation = true;

	[DataEditorSlider("GENERIC_UILABEL_SPEED", -100, 100)]
	public float speed = 40;

	/// <summary>
	/// Center position at the end of the last LateUpdate, used to carry orbiting items along when
	/// the center moves.
	/// </summary>
	private Vector2 lastPosition;

	private void OnEnable() {
		MapManager.PolyMapLoadedAction += OnMapLoaded;
		MapManager.PolyMapLoadedToEditorAction += OnMapLoaded;
		ItemManager.ItemsMoveStartAction += ShowDragGuide;
		ItemManager.ItemsMoveEndAction += OnItemsMoveEnd;
		RoomEditor.PlayModeActivatedAction += HideDragGuide;
		GetComponent<Item>().ItemDuplicatedAction += OnItemDuplicate;
		GetComponent<Item>().StateChangedAction += CheckState;
		GetComponent<Item>().ItemAboutToBeDestroyedAction += RemoveAllItems;
		GetComponent<Item>().ItemDraggedOnTopAction += OnItemOverlap;
		GetComponent<Item>().ItemMovedAction += MoveOrbitingItems;
		RoomEditor.PlayModeActivatedAction += GetItemsFromGUIDs;
		RoomEditor.EditModeActivatedAction += GetItemsFromGUIDs;
		UndoManager.UndidItemMoveAction += RepositionOrbitingItems;
		lastPosition = transform.position;
		// On the first enable, Start resolves the GUIDs; later re-enables rebind here, because
		// OnDisable released the items.
		if (started) {
			GetItemsFromGUIDs();
		}
	}

	private void OnDisable() {
		MapManager.PolyMapLoadedAction -= OnMapLoaded;
		MapManager.PolyMapLoadedToEditorAction -= OnMapLoaded;
		ItemManager.ItemsMoveStartAction -= ShowDragGuide;
		ItemManager.ItemsMoveEndAction -= OnItemsMoveEnd;
		RoomEditor.PlayModeActivatedAction -= HideDragGuide;
		GetComponent<Item>().ItemDuplicatedAction -= OnItemDuplicate;
		GetComponent<Item>().StateChangedAction -= CheckState;
		GetComponent<Item>().ItemAboutToBeDestroyedAction -= RemoveAllItems;
		GetComponent<Item>().ItemDraggedOnTopAction -= OnItemOverlap;
		GetComponent<Item>().ItemMovedAction -= MoveOrbitingItems;
		RoomEditor.PlayModeActivatedAction -= GetItemsFromGUIDs;
		RoomEditor.EditModeActivatedAction -= GetItemsFromGUIDs;
		UndoManager.UndidItemMoveAction -= RepositionOrbitingItems;
		// Releases the items without deleting them, then restores the GUIDs, since RemoveAllItems
		// clears those too.
		List<string> savedGUIDs = new List<string>(orbitingItemGUIDs);
		RemoveAllItems(false);
		orbitingItemGUIDs.AddRange(savedGUIDs);
	}

	private void OnMapLoaded(string _) {
		GetItemsFromGUIDs();
	}

	private void OnItemsMoveEnd(Item[] _) {
		HideDragGuide();
	}

	private bool started;

	private void Start() {
		started = true;
		GetItemsFromGUIDs();
	}

	private void OnItemDuplicate(Item newItem) {
		// The copy starts empty and then gets its own duplicate of each orbiting item instead of
		// sharing the originals.
		newItem.GetComponent<ItemOrbit>().RemoveAllItems(false);
		newItem.GetComponent<ItemOrbit>().GetItemsFromGUIDs();

		foreach (Item orbitingItem in orbitingItems) {
			if (orbitingItem) {
				newItem.GetComponent<ItemOrbit>().AddItem(ItemManager.DuplicateItem(orbitingItem));
			}
		}
	}

	private void OnItemOverlap(Item item) {
		// Dropping an item on the center toggles its membership; items on the ban list are
		// ignored.
		if(PolyHelper.IsItemInBanList("Line/Orbit", item.data.id)) {
			return;
		}
		if (orbitingItems.Contains(item)) {
			RemoveItem(item, false);
		} else {
			AddItem(item);
		}
	}

	private void LateUpdate() {
		// Drops destroyed entries and redraws the lines every frame, in every state.
		UpdateState();
		// Move the orbiting items, taking rotation into account
		if (active) {
			// Each item turns speed * 1.5 degrees per second, so speed 40 gives 60 degrees per
			// second; pitch is 1 at speed 20 and about 0.17 at speed 1.
			foreach (Item item in orbitingItems) {
				if (item) {
					// Make sure items are locked in place relative to the center of the orbit, even if the center moves
					item.transform.position += (Vector3)((Vector2)transform.position - lastPosition);
					// Save initial item rotation
					Vector3 saveRotation = item.transform.eulerAngles;
					// Even out the speed across all rotations
					item.transform.RotateAround(transform.position, Vector3.forward, (speed * 1.5f) * Time.deltaTime);
					// If we want to lock our item in place, force the item's rotation back to what it was
					if (lockOrbitingItemRotation) {
						item.transform.eulerAngles = saveRotation;
					}
				}
			}

			// Change pitch based on speed
			audioSource.pitch = (0.5f + ((Mathf.Abs(speed) - 1) * 2.5f / 19)) / 3;
		}
		// Updated in every state, so the loop above only adds center moves made during play.
		lastPosition = transform.position;
	}

	public void AddItem(Item item) {
		// Orbiting items cannot be deleted by a click until they are removed; all lines are
		// rebuilt so the line list grows in step.
		item.canDestroyWithMouseClick = false;
		orbitingItems.Add(item);
		orbitingItemGUIDs.Add(item.data.guid);
		CreateNewLineRenderers();
	}

	private void RemoveItem(Item item, bool destroy = false) {
		if (!item) {
			return;
		}

		item.canDestroyWithMouseClick = true;

		// IndexOf is read before Remove because the line and GUID at that index go first; removing
		// the item earlier would shift the index.
		if (lineRenderers[orbitingItems.IndexOf(item)]) {
			Destroy(lineRenderers[orbitingItems.IndexOf(item)].gameObject);
		}
		lineRenderers.RemoveAt(orbitingItems.IndexOf(item));
		orbitingItemGUIDs.RemoveAt(orbitingItems.IndexOf(item));
		orbitingItems.Remove(item);
		
		// Either deletes the item, or frees it and restores its prefab's rotation.
		if (destroy) {
			ItemManager.DeleteItem(item, false);
		} else if (item && ItemManager.instance) {
			item.transform.eulerAngles = ItemManager.instance.itemPrefabs[item.data.id].transform.eulerAngles;
		}
	}

	/// <summary>
	/// Used for the destroy event, so orbiting items are deleted along with the center.
	/// </summary>
	private void RemoveAllItems() { RemoveAllItems(true); }

	private void RemoveAllItems(bool destroy) {
		// Goes backwards because RemoveItem shrinks the lists; null entries are skipped and then
		// dropped by the Clear calls.
		for (int i = orbitingItems.Count - 1; i >= 0; i--) {
			if (orbitingItems[i]) {
				RemoveItem(orbitingItems[i], destroy);
			}
		}
		orbitingItems.Clear();
		orbitingItemGUIDs.Clear();
		lineRenderers.Clear();
	}

	private void CreateNewLineRenderers() {
		for (int i = 0; i < lineRenderers.Count; i++) {
			if (lineRenderers[i]) {
				Destroy(lineRenderers[i].gameObject);
			}
		}

		lineRenderers.Clear();
		// Every line is recreated, one per item, with a null slot for a missing item so the
		// indices stay aligned.
		lineRenderers.Capacity = 0;

		for (int i = 0; i < orbitingItems.Count; i++) {
			if (orbitingItems[i]) {
				lineRenderers.Add(Instantiate(lineRendererPrefab, transform.position, Quaternion.identity, transform).GetComponent<LineRenderer>());
			} else {
				lineRenderers.Add(null);
			}
		}
	}

	private void UpdateState() {
		for (int i = 0; i < orbitingItems.Count; i++) {
			// A missing item loses its GUID and line at the same index; the scan then starts over,
			// because removal shifts later entries.
			if (!orbitingItems[i]) {
				orbitingItems.RemoveAt(i);
				orbitingItemGUIDs.RemoveAt(i);
				if (lineRenderers[i]) {
					Destroy(lineRenderers[i].gameObject);
				}
				lineRenderers.RemoveAt(i);
				// Redo the whole loop just in case there's more than one item without an associated GameObject
				UpdateState();
				return;
			}
			
			LineRenderer lineRenderer = lineRenderers[i];
			lineRenderer.positionCount = 2;
			lineRenderer.SetPositions(new []{ transform.position, orbitingItems[i].transform.position });		
		}
	}

	public void GetItemsFromGUIDs() {
		// A GUID with no item gives a null entry, which UpdateState removes together with its GUID
		// on the next LateUpdate.
		orbitingItems.Clear();
		foreach (string guid in orbitingItemGUIDs) {
			orbitingItems.Add(ItemManager.GetItemWithGUID(guid));
		}
		CreateNewLineRenderers();
	}
	
	private void MoveOrbitingItems(Vector3 delta) {
		foreach (var orbitingItem in orbitingItems) {
			if (orbitingItem) {
				// Applies an editor drag of the center to each orbiting item.
				orbitingItem.transform.position += delta;
			}
		}
	}

	/// <summary>
	/// Recalculates the positions of the orbiting items based on their relative distance to the center.
	/// </summary>
	private void RepositionOrbitingItems(string guid, string dataString) {
		// The undo data holds the center's new position as JSON; orbiting items move by its offset
		// from the saved position, ignoring z.
		Vector3 newCenter = JsonUtility.FromJson<Vector3>(dataString);

		// Undo events for other items are ignored.
		if (guid != GetComponent<Item>().data.guid) {
			return;
		}
		
		var deltaPosition = (Vector3)((Vector2)newCenter - GetComponent<Item>().data.position);
		MoveOrbitingItems(deltaPosition);
	}
	
	private void CheckState(State state) {
		// Check if the room is currently playing
		if (state == State.Play) {
			active = true;
		} else {
			active = false;
		}
		// Mute the item if it's not currently playing
		audioSource.mute = !active;
	}

	/// <summary>
	/// Speed in effect before Freeze, put back by Unfreeze.
	/// </summary>
	private float savedSpeed = 40;

	/// <summary>
	/// Stops movement and can be unfrozen with Unfreeze
	/// </summary>
	public void Freeze() {
		savedSpeed = speed;
		speed = 0;
	}

	/// <summary>
	/// Unfreezes the item, setting it back to its default speed
	/// </summary>
	public void Unfreeze() {
		speed = savedSpeed;
	}

	private void ShowDragGuide(Item[] items) {
		// Shows the guide only while exactly one item is dragged and that item is allowed to
		// orbit; every center in the room reacts to the same event.
		if (items.Length != 1)
			return;
		
		if(PolyHelper.IsItemInBanList("Line/Orbit", items[0].data.id)) {
			return;
		}
		if(editorGuideSprite != null) {
			editorGuideSprite.enabled = true;
			editorGuideParticles.SetActive(true);
		}
	}
	private void HideDragGuide() {
		if(editorGuideSprite != null) {
			editorGuideSprite.enabled = false;
			editorGuideParticles.SetActive(false);
		}
	}
}
