/*
 * Turns a placed item into a pressure button that swaps a connected item for a hidden, edited copy
 * of it. In the editor, the user clicks the connect button and then an item; that item's GUID is
 * stored and the item is serialized into activeItemAsString, from which CreateActiveItem builds
 * the inactive copy held in activeItem. Editor and save events keep that string in sync with the
 * connected item and remove the copy along with the button. In play, a collision from the chosen
 * layer calls ButtonHit, which hides the connected item and shows the copy; with a timer, Update
 * counts down and ButtonReset swaps them back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PolyMap;
using RoomEditorLib;
using UndoSystem;
using UnityEngine;

/// <summary>
/// Makes an item able to be affected by a button
/// </summary>
[DataEditorComponent("EDITOR_DATAEDITOR_BUTTON_TITLE")]
public class InteractableButton : MonoBehaviour {
	public enum Direction { Down, Up, Left, Right }

	/// <summary>
	/// Shader property id of the timer indicator's cutoff value, looked up once so Update skips a
	/// string lookup every frame.
	/// </summary>
	private int cutoffPropertyID = Shader.PropertyToID("_Cutoff");

	/// <summary>
	/// Set by ButtonHit and cleared by ButtonReset; while set, further hits do nothing.
	/// </summary>
	private bool buttonPressed;

	/// <summary>
	/// True while MoveButton slides the button; ButtonHit and ButtonReset both return early during
	/// that time.
	/// </summary>
	private bool buttonAnimating;

	[SerializeField] [IgnoreWhenSaving] private LayerMask companionLayer;

	[SerializeField] [IgnoreWhenSaving] private LayerMask catLayer;

	[SerializeField] [IgnoreWhenSaving] private AudioSource audioSource;

	[SerializeField] [IgnoreWhenSaving] private SpriteRenderer timerIndicator;

	[SerializeField] [IgnoreWhenSaving] private AudioClip defaultClip;

	[SerializeField] [IgnoreWhenSaving] private AudioClip timerClip;

	[SerializeField] [IgnoreWhenSaving] private LineRenderer connectionIndicationLineRenderer;

	/// <summary>
	/// Serialized form of the copy shown while pressed; when empty, CreateActiveItem does nothing.
	/// </summary>
	[Multiline(20)] public string activeItemAsString = "";

	[DataEditorDropdown(
		"EDITOR_DATAEDITOR_BUTTON_MOVEDIRECTION_TITLE",
		new[]
		{
			"GENERIC_DIRECTION_DOWN",
			"GENERIC_DIRECTION_UP",
			"GENERIC_DIRECTION_LEFT",
			"GENERIC_DIRECTION_RIGHT"
		})]
	public Direction buttonMoveDirection;

	[DataEditorToggle("EDITOR_DATAEDITOR_BUTTON_CATACTIVATED_TITLE")]
	public bool catActivated;

	[DataEditorToggle("EDITOR_DATAEDITOR_BUTTON_USETIMER_TITLE")]
	public bool hasTimer;

	/// <summary>
	/// Stored in tenths of a second: the slider's 5 to 100 gives 0.5 to 10 seconds, so 30 becomes a
	/// 3 second countdown.
	/// </summary>
	[DataEditorConditional("hasTimer", true)]
	[DataEditorSlider("EDITOR_DATAEDITOR_BUTTON_TIMER_SLIDER_LABEL", 5, 100, wholeNumbers = true)] public int timeUntilUnpress = 30;

	/// <summary>
	/// Seconds left before the button unpresses; any value above zero also shows the timer
	/// indicator.
	/// </summary>
	private float currentTimer = 0;

	/// <summary>
	/// Seconds until the next timer tick sound.
	/// </summary>
	private float sfxTimer = 0;

	/// <summary>
	/// Inactive copy built from activeItemAsString with its own GUID, shown in place of the
	/// connected item while pressed.
	/// </summary>
	[DataEditorItemReference] public Item activeItem;

	/// <summary>
	/// GUID of the item this button swaps; connecting rejects an item whose GUID another button
	/// already holds.
	/// </summary>
	public string connectedItemGUID;

	/// <summary>
	/// These handlers are removed again in OnDestroy; they re-serialize the copy before play,
	/// rebuild it before a save, destroy it with this item, and clear the connection on
	/// duplication.
	/// </summary>
	private void Awake() {
		RoomEditor.PrePlayModeActivatedAction += UpdateActiveItemString;
		MapManager.PolyMapAboutToBeSavedAction += CreateActiveItem;
		GetComponent<Item>().ItemAboutToBeDestroyedAction += DestroyActiveItem;
		GetComponent<Item>().ItemCreatedAsDuplicateAction += OnDuplicate;
	}

	private void Start() {
		CreateActiveItem();
	}

	private void Update() {
		timerIndicator.enabled = (currentTimer > 0);

		if (ItemManager.cachedState == State.Play) {
			if (currentTimer > 0) {
				if (sfxTimer <= 0) {
					audioSource.clip = timerClip;
					audioSource.Play();
					
					// Ticks eight times per countdown: with timeUntilUnpress 30 the countdown is 3
					// s, so a tick plays every 0.375 s.
					sfxTimer = (timeUntilUnpress / 10f) / 8;
				} else {
					sfxTimer = Mathf.Clamp(sfxTimer - Time.deltaTime, 0, 100);
				}

				currentTimer = Mathf.Clamp(currentTimer - Time.deltaTime, 0, 100);
				// Cutoff rises from 0 to 1 as time runs out; with 1.5 s left of 3 s it is 0.5.
				float normalized = 1 - currentTimer / (timeUntilUnpress / 10f);
				timerIndicator.material.SetFloat(cutoffPropertyID, normalized);

				if (currentTimer <= 0) {
					ButtonReset();
				}
			}
		} else {
			// Outside play, the connection line shows only while a copy exists.
			connectionIndicationLineRenderer.enabled = (bool)activeItem;

			if (connectionIndicationLineRenderer.enabled) {
				// The lookup is redone only when the cached item is gone or the GUID has changed;
				// if no item has that GUID, the line is hidden.
				if (!cachedItemForIndicator || cachedItemForIndicator.data.guid != connectedItemGUID) {
					cachedItemForIndicator = ItemManager.GetItemWithGUID(connectedItemGUID);
					if (!cachedItemForIndicator) {
						connectionIndicationLineRenderer.enabled = false;
						cachedShapeForIndicator = null;
						return;
					}
					cachedShapeForIndicator = cachedItemForIndicator.GetComponent<Shape>();
				}
				
				Vector3 pos = cachedItemForIndicator.transform.position;

				// For shapes, the line ends at the shape center rather than at the transform
				// position.
				if (cachedShapeForIndicator) {
					pos = cachedShapeForIndicator.GetShapeCenter();
				}
				
				connectionIndicationLineRenderer.SetPosition(0, transform.position);
				connectionIndicationLineRenderer.SetPosition(1, pos);
			} else {
				if (cachedItemForIndicator != null) {
					cachedItemForIndicator = null;
					cachedShapeForIndicator = null;
				}
			} 
		}
	}

	private void OnDisable() {
		StopAllCoroutines();
	}

	private void OnDestroy() {
		// Reading material gives this renderer its own material instance, which Unity does not
		// free with the object, so it is destroyed here.
		if (timerIndicator.sharedMaterial != timerIndicator.material) {
			Destroy(timerIndicator.material);
		}

		RoomEditor.PrePlayModeActivatedAction -= UpdateActiveItemString;
		MapManager.PolyMapAboutToBeSavedAction -= CreateActiveItem;
		GetComponent<Item>().ItemAboutToBeDestroyedAction -= DestroyActiveItem;
		GetComponent<Item>().ItemCreatedAsDuplicateAction -= OnDuplicate;

		// The hidden copy belongs to this button and goes with it.
		DestroyActiveItem();
	}

	private void OnDuplicate() {
		// Clears the connection so a duplicated button is not tied to the same item; the copy
		// reference is dropped rather than destroyed.
		if (!string.IsNullOrEmpty(connectedItemGUID)) {
			connectedItemGUID = string.Empty;
			activeItem = null;
			activeItemAsString = string.Empty;
		}
	}

	private void OnCollisionEnter2D(Collision2D collision) {
		// If the button hit is set to only work for the cat, check for that
		if (catActivated == true) {
			// OR-ing the collider's layer bit into the mask leaves the mask unchanged only if the
			// bit is already set; layer 8, for example, is bit value 256.
			if (catLayer == (catLayer | (1 << collision.gameObject.layer))) {
				ButtonHit();
			}
		// If the button is set to be stepped on by the companion, check for that
		} else {
			if (companionLayer == (companionLayer | (1 << collision.gameObject.layer))) {
				ButtonHit();
			}
		}
	}

	#region DataEditor 

	[DataEditorButton("EDITOR_DATAEDITOR_BUTTON_CONNECTTOITEM_BUTTON_LABEL")]
	private void ConnectToClickedItem() {
		StartCoroutine(ConnectToClickedItemCoroutine());
	}

	private IEnumerator ConnectToClickedItemCoroutine() {
		// The old copy and connection are cleared first, so this button's own GUID cannot trip the
		// duplicate check below; item selection is paused while picking.
		DestroyActiveItem();
		connectedItemGUID = "";
		ItemManager.AllowSelecting = false;
		//Prevent problem where connecting to the same item that the DataEditor is already edited the connection doesn't work
		while (!Input.GetMouseButtonUp(0)) {
			yield return new WaitForEndOfFrame();
		}

		RoomEditorToast.ShowToast("EDITOR_DATAEDITOR_BUTTON_TOAST_CONNECTTOITEMSTART");

		// The next press picks whatever item is under the mouse.
		while (!Input.GetMouseButton(0)) {
			yield return new WaitForEndOfFrame();
		}

		Item item = ItemManager.GetProminentItemInFrontOfMouse();
		ItemManager.AllowSelecting = true;

		if (item != null) {
			// Rejects an item already connected to any button.
			foreach (var button in FindObjectsOfType<InteractableButton>()) {
				if (button.connectedItemGUID == item.data.guid) {
					//Item item is already connected to another button
					RoomEditorToast.ShowToast("EDITOR_DATAEDITOR_BUTTON_TOAST_CONNECTTOITEMFAIL");
					yield break;
				}
			}

			connectedItemGUID = item.data.guid;
			// Serializes the picked item and builds the hidden copy from it; the data editor is
			// then reopened so its fields show the new connection.
			DestroyActiveItem();
			activeItemAsString = ItemManager.GetStringFromItem(item);
			CreateActiveItem();
			DataEditor.StopEditingItem(false);
			DataEditor.EditItem(GetComponent<Item>());

			RoomEditorToast.ShowToast("EDITOR_DATAEDITOR_BUTTON_TOAST_CONNECTTOITEMEND");
		} else {
			RoomEditorToast.ShowToast("EDITOR_DATAEDITOR_BUTTON_TOAST_CONNECTTOITEMFAIL");
		}
	}

	/// <summary>
	/// Shown only while a connection exists.
	/// </summary>
	[DataEditorInverseConditional("connectedItemGUID", "")]
	[DataEditorButton("EDITOR_DATAEDITOR_BUTTON_DISCONNECTITEM_BUTTON_LABEL")]
	private void DisconnectConnectedItem() {
		connectedItemGUID = string.Empty;
		activeItem = null;
		activeItemAsString = string.Empty;
		RoomEditorToast.ShowToast("EDITOR_DATAEDITOR_BUTTON_TOAST_DISCONNECTITEM");
		// Ensure all ui visuals update
		DataEditor.EditItem(GetComponent<Item>());
	}

	#endregion

	#region Active Items

	private void CreateActiveItem() {
		// Returns early if a copy already exists or there is nothing to build from, so repeated
		// Start and save calls do no harm.
		if (activeItem || activeItemAsString == "") {
			return;
		}

		// Only the first created item is used; it gets a new GUID so it cannot collide with the
		// item it was serialized from.
		activeItem = ItemManager.CreateItemsFromString(activeItemAsString, ItemManager.cachedState)[0];
		activeItem.data.guid = Guid.NewGuid().ToString();
		
		// If the connected item no longer exists, the whole connection is cleared and the copy
		// discarded.
		if (!ItemManager.GetItemWithGUID(connectedItemGUID)) {
			activeItemAsString = "";
			connectedItemGUID = "";
			DestroyActiveItem();
			return;
		}

		Item connectedItem = ItemManager.GetItemWithGUID(connectedItemGUID);
		// Only an active connected item supplies position, rotation and component count; while it
		// is inactive, the copy keeps its saved values.
		if (connectedItem.gameObject.activeSelf) {
			activeItem.data.position = connectedItem.data.position;
			activeItem.data.rotation = connectedItem.data.rotation;
			activeItem.data.additionalComponentCount = connectedItem.data.additionalComponentCount;
		}
		
		ThemeSystem.ApplyCurrentThemeToItem(activeItem);
		// The copy stays hidden until a press shows it.
		activeItem.gameObject.SetActive(false);

		UpdateActiveItemString();
	}

	// Called BEFORE entering Play Mode
	private void UpdateActiveItemString() {
		// Syncs the copy with any edits made to the connected item since connecting, then
		// re-serializes it.
		if (!activeItem) {
			return;
		}

		// Update the active item's position & rotation
		Item connectedItem = ItemManager.GetItemWithGUID(connectedItemGUID);
		if (!connectedItem) {
			return;
		}
		activeItem.transform.position = connectedItem.transform.position;
		activeItem.transform.rotation = connectedItem.transform.rotation;
		
		// Update the active item's additional component count
		activeItem.data.additionalComponentCount = connectedItem.data.additionalComponentCount;

		// If the active item is a shape, update its shape points
		if (activeItem.GetComponent<Shape>()) {
			activeItem.GetComponent<Shape>().pointData = ItemManager.GetItemWithGUID(connectedItemGUID).GetComponent<Shape>().pointData;
		}

		// Turn all that into a string
		activeItemAsString = ItemManager.GetStringFromItem(activeItem);
	}

	private void DestroyActiveItem() {
		if (!activeItem) {
			return;
		}

		Destroy(activeItem.gameObject);
		activeItem = null;
	}

	#endregion

	#region Button Logic

	/// <summary>
	/// Lookup cache for the connection line drawn by Update outside play.
	/// </summary>
	private Item cachedItemForIndicator;
	private Shape cachedShapeForIndicator;
	
	public void ButtonHit() {
		if (buttonPressed || buttonAnimating) {
			return;
		}
		
		// Set before the lookup, so even with the connected item missing the button stays pressed.
		buttonPressed = true;

		if (!ItemManager.GetItemWithGUID(connectedItemGUID)) {
			// Item cannot be found...
			return;
		}

		Item connectedItem = ItemManager.GetItemWithGUID(connectedItemGUID);
		// Hides the connected item and shows the copy.
		UseButton(connectedItem, activeItem, true);

		if (hasTimer) {
			// Uses the same tenths-to-seconds conversion as Update, and restarts the tick timer as
			// well.
			currentTimer = timeUntilUnpress / 10f;
			sfxTimer = (timeUntilUnpress / 10f) / 8;
		}
	}

	private void ButtonReset() {
		// Only a pressed button that is not moving can reset; the reset hides the copy and shows
		// the connected item again.
		if (!buttonPressed || buttonAnimating) {
			return;
		}

		buttonPressed = false;

		if (!ItemManager.GetItemWithGUID(connectedItemGUID)) {
			// Item cannot be found
			return;
		}

		Item connectedItem = ItemManager.GetItemWithGUID(connectedItemGUID);
		UseButton(activeItem, connectedItem, false);
	}

	private void UseButton(Item source, Item target, bool pressState) {
		// Play a sound
		audioSource.clip = defaultClip;
		audioSource.Play();

		// Turn off the source item and turn on the target item
		source.gameObject.SetActive(false);
		target.gameObject.SetActive(true);

		//Force the item to reset to its original spin direction
		target.SetState(State.Editor);
		target.SetState(State.Play);

		// A spinning target continues from the rotation the source had reached.
		if (target.GetComponent<Spinner>() && target.GetComponent<Spinner>().zRotationSpeed != 0) {
			target.transform.rotation = source.transform.rotation;
		}

		if (target.GetComponent<ProjectileDispenser>()) {
			// Dispensers are turned to their own stored rotation angle.
			target.transform.eulerAngles = new Vector3(0, 0, target.GetComponent<ProjectileDispenser>().rotation);
		}

		// Apply the current theme to the target
		ThemeSystem.ApplyCurrentThemeToItem(target);

		// Move the button visually
		Direction direction = pressState ? buttonMoveDirection : GetReverseDirection(buttonMoveDirection);
		// Pressing moves the button along buttonMoveDirection; releasing moves it back the
		// opposite way.
		StartCoroutine(MoveButton(direction));
	}

	private IEnumerator MoveButton(Direction direction) {
		buttonAnimating = true;

		Vector2 startPosition = transform.position;
		Vector2 endPosition = transform.position;

		switch (direction) {
			case Direction.Down:
				endPosition += Vector2.down;
				break;
			case Direction.Up:
				endPosition += Vector2.up;
				break;
			case Direction.Left:
				endPosition += Vector2.left;
				break;
			case Direction.Right:
				endPosition += Vector2.right;
				break;
		}

		Vector2 indicatorPosition = timerIndicator.transform.position;

		// Slides one unit over about 1/8 s; the timer indicator is set back to its starting world
		// position each frame, so it stays still while the button moves.
		for (float i = 0; i < 1; i += Time.deltaTime * 8f) {
			transform.position = Vector2.Lerp(startPosition, endPosition, i);
			timerIndicator.transform.position = indicatorPosition;
			yield return new WaitForEndOfFrame();
		}

		// Snaps to the end, since the loop stops before i reaches 1.
		transform.position = endPosition;
		buttonAnimating = false;
	}

	/// <summary>
	/// Gets the reverse direction of a given direction.
	/// </summary>
	/// <param name="direction"></param>
	/// <returns></returns>
	private Direction GetReverseDirection(Direction direction) {
		switch(direction) {
			case Direction.Down:
				return Direction.Up;
			case Direction.Up:
				return Direction.Down;
			case Direction.Left:
				return Direction.Right;
			case Direction.Right:
				return Direction.Left;
		}

		// Default
		return Direction.Up;
	}

	#endregion
}
