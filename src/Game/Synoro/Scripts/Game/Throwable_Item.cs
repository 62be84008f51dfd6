using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using PolyMap;
using Cat;
using RSSystem;
using Language;

/// <summary>
/// Only transformItemDataString is saved. transformItemData and transformItemName are rebuilt from
/// it in Start, so any change to the data must also refresh the string.
/// </summary>
[DataEditorComponent("EDITOR_DATAEDITOR_THROWABLEITEM_TITLE")]
public class ThrowableItem : MonoBehaviour
{
	#region PUBLICS

	public enum ThrowAction { Nothing }
	public enum ReceiveAction { Nothing, Transform }

	public ThrowAction throwAction;
	public ReceiveAction receiveAction;

	[IgnoreWhenSaving, DataEditorInverseConditional("transformItemDataString", "")]
	[DataEditorItemDataReference("EDITOR_DATAEDITOR_THROWABLEITEM_TRANSFORMITEMSECTION_TITLE")]
	public Item.Data transformItemData;

	[IgnoreWhenSaving, DataEditorInverseConditional("transformItemDataString", "")]
	[DataEditorStringDisplay("EDITOR_DATAEDITOR_THROWABLEITEM_TRANSFORMINTO_TITLE")]
	public string transformItemName;

	[IgnoreWhenSaving]
	public GameObject owner;

	/// <summary>
	/// Meant to be saved as a Transform Item the next time the player saves the level.
	/// Accounts for multi-data items.
	/// </summary>
	[DataEditorInverseConditional("transformItemDataString", "")]
	public string transformItemDataString = "";

	[IgnoreWhenSaving]
	public bool respawning;

	[IgnoreWhenSaving]
	public bool receiving;

	#endregion

	#region PRIVATES

	private static ThrowableItem instance;

	private Color startColor;
	private SpriteRenderer spriteRenderer;
	private AudioSource audioSource;
	private Item createdItem;

	/// <summary>
	/// The intensity of the sprite that will appear when an item it overlapping.
	/// </summary>
	private float glowSpriteMaximumTransparency = 0.2f;

	[IgnoreWhenSaving]
	[SerializeField]
	private AudioClip hitSound;

	[IgnoreWhenSaving]
	[SerializeField]
	private AudioClip pickupSound;

	[IgnoreWhenSaving]
	[SerializeField]
	private AudioClip receivedSound;

	[IgnoreWhenSaving]
	[SerializeField]
	private SpriteRenderer glowSprite;

	/// <summary>
	/// Position recorded every frame that is not instadeath, damage, or outside of a wall.
	/// Teleported back there if found outside of reasonable positions.
	/// </summary>
	private Vector2 lastSafePosition;

	[SerializeField, IgnoreWhenSaving]
	private LayerMask wallCheckLayerMask;

	[SerializeField, IgnoreWhenSaving]
	private SpriteRenderer editorGuideSprite;
	[SerializeField, IgnoreWhenSaving]
	private ParticleSystem editorGuideParticles;

	#endregion

	#region MAIN METHODS

	private void Awake()
	{
		instance = this;

		spriteRenderer = GetComponentInChildren<SpriteRenderer>();
		audioSource = GetComponent<AudioSource>();
		startColor = spriteRenderer.material.color;

		UpdateTransformItemName();

		// WallCheck is invoked by its name as a string, so renaming the method stops the checks
		// without any compile error. It runs every 0.1 s.
		InvokeRepeating("WallCheck", 0.1f, 0.1f);
	}

	private IEnumerator Start()
	{
		// Fixes an issue with respawning back to Vector3(0, 0, 0).
		lastSafePosition = transform.position;

		GetItemDataFromString();

		yield return new WaitForEndOfFrame();
		// The item snaps to its parent after the first frame has ended.
		transform.position = this.transform.parent.position;

		// Stop item from being tiny in edit mode if moved around whildst the game is paused.
		transform.localScale = Vector3.one;
	}

	private void OnEnable()
	{
		ItemManager.ItemsMoveStartAction += ShowDragGuide;
		ItemManager.ItemsMoveEndAction += OnItemsMoveEnd;
		RoomEditor.PlayModeActivatedAction += HideDragGuide;

		// The created item is destroyed before the map is saved.
		MapManager.PolyMapAboutToBeSavedAction += DestroyCreatedItem;

		GetComponentInParent<Item>().ItemDraggedOnTopAction += OnItemOver;

		GetComponentInParent<Item>().ItemDataChangedAction += UpdateTransformItemString;
	}

	private void OnDisable()
	{
		MapManager.PolyMapAboutToBeSavedAction -= DestroyCreatedItem;

		ItemManager.ItemsMoveStartAction -= ShowDragGuide;
		ItemManager.ItemsMoveEndAction -= OnItemsMoveEnd;

		RoomEditor.PlayModeActivatedAction -= HideDragGuide;

		if (GetComponentInParent<Item>())
		{
			GetComponentInParent<Item>().ItemDraggedOnTopAction -= OnItemOver;
			GetComponentInParent<Item>().ItemDataChangedAction -= UpdateTransformItemString;
		}

		// Don't destroy the item if the player is exiting the room editor.
		if (!GameObject.Find("Room Editor Canvas(Clone)"))
		{
			DestroyCreatedItem();
		}
	}

	private void Update()
	{
		// Fixes an issue with issues not being in the childItem in play mode.
		// Otherwise planetApple is not moved with orbitals.
		if (RoomEditor.CurrentMode == RoomEditor.EditorMode.Edit)
		{
			// In edit mode the item is pinned to its parent.
			transform.localPosition = Vector3.zero;
		}

		// Instadeath in Void.
		if (RoomSettings.CurrentRoomSettings.hasVoid && transform.position.y < RoomSettings.CurrentRoomSettings.voidHeight)
		{
			Respawn();
		}

		// If glow sprite not visable then don't do any gradient calculations, return here for better performace.
		if (glowSprite.color.a == 0)
		{
			return;
		}

		Color targetColor = glowSprite.color;
		// The glow fades at 2 alpha per second, which takes it from the 0.2 cap to 0 in 0.1 s.
		targetColor.a -= 2 * Time.deltaTime;

		// 0% transparency cap.
		if (targetColor.a < 0)
		{
			targetColor.a = 0;
		}

		glowSprite.color = targetColor;
	}

	private void OnCollisionEnter2D(Collision2D c)
	{
		if (c.gameObject.tag == "Instant Death" || c.gameObject.tag == "Damage")
		{
			Respawn();
		}

		if (audioSource.enabled)
		{
			if (!audioSource.isPlaying)
			{
				if (c.relativeVelocity.magnitude > 1)
				{
					// Volume scales with impact speed, so a relative speed of 10 gives 0.2. Hits
					// at speed 1 or below make no sound, and a clip that is already playing is
					// never cut off.
					audioSource.volume = c.relativeVelocity.magnitude / 50;
					audioSource.pitch = Random.Range(0.8f, 1.2f);
					audioSource.clip = hitSound;
					audioSource.Play();
				}
			}
		}
	}

	/// <summary>
	/// Starts the death loop again because the previous one finished.
	/// </summary>
	private void OnCollisionStay2D(Collision2D c)
	{
		if (c.gameObject.tag == "Instant Death" || c.gameObject.tag == "Damage")
		{
			Respawn();
		}
	}

	private void OnTriggerStay2D(Collider2D t)
	{
		if (t.gameObject.tag == "Instant Death" || t.gameObject.tag == "Damage")
		{
			Respawn();
		}
	}

	private void OnItemOver(Item item)
	{
		// Ignores this item being dropped onto itself.
		if (item == this.GetComponent<Item>()) return;

		// Do nothing if item is blacklisted from being affected by this.
		if (PolyHelper.IsItemInBanList("ThrowableItem", item.data.id)) return;

		// Do nothing if both are shapes.
		if (item.data.id == 7 || item.data.id == 37)
		{
			// For these ids, the drop is refused when the dropped item's own stored transform data
			// also has one of them.
			Item.Data possibleItemData = item.GetComponentInChildren<ThrowableItem>().transformItemData;

			if (possibleItemData.id == 7 || possibleItemData.id == 37)
			{
				return;
			}
		}

		// The dropped item is absorbed: its data becomes the transform target and the item itself
		// is deleted.
		transformItemData = item.data;
		UpdateTransformItemString();
		UpdateTransformItemName();
		ItemManager.DeleteItem(item, false);
	}

	#endregion

	#region PUBLIC METHODS

	public void Glow()
	{
		// Exact equality is reliable because the clamp below assigns the cap value itself.
		if (glowSprite.color.a == glowSpriteMaximumTransparency)
		{
			return;
		}

		Color targetColor = glowSprite.color;
		// This rises at 4 per second against Update's fade of 2, so Glow must be called every
		// frame to gain a net 2 per second. At that rate it goes from 0 to the cap in 0.1 s.
		targetColor.a += 4 * Time.deltaTime;

		// 20% transparency cap.
		if (targetColor.a > glowSpriteMaximumTransparency)
		{
			targetColor.a = glowSpriteMaximumTransparency;
		}

		glowSprite.color = targetColor;
	}

	/// <summary>
	/// Update the save string of the transform item to match what it's current itemdata is.
	/// </summary>
	private void UpdateTransformItemString()
	{
		// With no guid the string is left as it was, which is why RemoveTransformItem clears the
		// string directly.
		if (!string.IsNullOrEmpty(transformItemData.guid))
		{
			transformItemDataString = ItemManager.GetStringFromItemData(transformItemData) + ItemManager.GetStringFromItemAdditionalData(transformItemData.additionalComponents);
		}
	}

	/// <summary>
	/// Get the actual name for the transform item.
	/// </summary>
	private void UpdateTransformItemName()
	{
		// Every id used here needs a matching "ITEM_<id>" field on the language object. For
		// example, id 12 looks up "ITEM_12".
		if (transformItemDataString != string.Empty)
			transformItemName = (string)ItemLanguage.CurrentLanguage.GetType().GetField("ITEM_" + transformItemData.id).GetValue(ItemLanguage.CurrentLanguage);
	}

	[DataEditorInverseConditional("transformItemDataString", "")]
	[DataEditorButton("EDITOR_DATAEDITOR_THROWABLEITEM_REMOVEITEM_BUTTON_LABEL")]
	public void RemoveTransformItem()
	{
		// Ensure it's not saving.
		transformItemData = new Item.Data();
		transformItemDataString = string.Empty;

		// Update name and reset the edit item panel so that the Transform Item Data is gone.
		UpdateTransformItemName();
		// Stopping and then restarting the edit rebuilds the panel, so the cleared fields
		// disappear from it.
		DataEditor.StopEditingItem(false);
		DataEditor.EditItem(GetComponentInParent<Item>());
	}

	/// <summary>
	/// Plays sounds for when this item is picked up.
	/// </summary>
	public void PickedUp()
	{
		// Sound effect.
		audioSource.pitch = 1;
		audioSource.volume = 1;
		audioSource.clip = pickupSound;
		audioSource.Play();
	}

	public void Thrown()
	{
		switch (throwAction)
		{
			case ThrowAction.Nothing:
				break;
		}
	}

	public void Received()
	{
		// The explosive behaviour is turned off so it cannot act during the transform.
		if (GetComponent<ThrowableExplosive>())
		{
			GetComponent<ThrowableExplosive>().enabled = false;
		}

		// Sound effect.
		audioSource.pitch = 1;
		audioSource.volume = 1;
		// This max distance stays on the source for every later sound.
		audioSource.maxDistance = 60;
		audioSource.clip = receivedSound;
		audioSource.Play();

		StartCoroutine(Transform());
	}

	IEnumerator Transform()
	{
		// Shrink away.
		Vector3 startingScale = transform.localScale;

		// At 6 per second, the shrink takes about 1/6 s.
		for (float i = 0; i < 1f; i += Time.deltaTime * 6)
		{
			transform.localScale = Vector3.Lerp(startingScale, Vector3.zero, i);
			yield return new WaitForEndOfFrame();
		}

		transform.localScale = Vector3.zero;
		
		// Without a transform item, this item just stays at zero scale.
		if (string.IsNullOrEmpty(transformItemDataString))
		{
			yield break;
		};

		// Create item to replace it with.
		createdItem = ItemManager.CreateNewItem(transformItemData, true);
		Shape possibleShape = createdItem.GetComponent<Shape>();

		// Always move to the center of the parent item.
		if (possibleShape)
		{
			createdItem.transform.position = this.transform.position - (Vector3)possibleShape.GetShapeCenter();
		}
		else
		{
			createdItem.transform.position = this.transform.position;
		}

		// Grow in.
		Vector3 savedScale = createdItem.transform.localScale;

		// Growth starts with the width at zero, and for a shape the height too.
		Vector3 itemStartingScale = new Vector3(0, savedScale.y, savedScale.z);

		if (possibleShape)
		{
			itemStartingScale.y = 0;
		}

		createdItem.transform.localScale = itemStartingScale;
		yield return new WaitForEndOfFrame();

		for (float i = 0; i < 1f; i += Time.deltaTime * 6)
		{
			createdItem.transform.localScale = Vector3.Lerp(itemStartingScale, savedScale, i);

			// Always move to the center of the parent item.
			if (possibleShape)
			{
				// Scaling the center offset by the current x scale keeps the growing shape
				// centered on this item.
				createdItem.transform.position = this.transform.position - ((Vector3)possibleShape.GetShapeCenter() * createdItem.transform.localScale.x);
			}

			yield return new WaitForEndOfFrame();
		}

		createdItem.transform.localScale = savedScale;

		// Always move to the center of the parent item.
		if (possibleShape)
		{
			createdItem.transform.position = this.transform.position - (Vector3)possibleShape.GetShapeCenter();
		}
	}

	private void DestroyCreatedItem()
	{
		if (createdItem) Destroy(createdItem.gameObject);
	}

	#endregion

	#region SYSTEM METHODS

	// Meant to prevent it moving outside of walls and staying in walls on respawn.
	public void WallCheck()
	{
		if (respawning || receiving)
		{
			return;
		}

		// Cease checks if in edit mode.
		if (RoomEditor.CurrentMode == RoomEditor.EditorMode.Edit)
		{
			lastSafePosition = this.transform.position;
			return;
		}

		// Distance the items will check.
		float checkDistance = 0.3f;

		// Raycast in many ways.
		RaycastHit2D[] leftChecks = new RaycastHit2D[4]
		{
			Physics2D.Raycast(this.transform.position, Vector2.left, checkDistance, wallCheckLayerMask),
			Physics2D.Raycast(this.transform.position, Vector2.right, checkDistance, wallCheckLayerMask),
			Physics2D.Raycast(this.transform.position, Vector2.up, checkDistance, wallCheckLayerMask),
			Physics2D.Raycast(this.transform.position, Vector2.down, checkDistance, wallCheckLayerMask)

		};

		// If the item was outside of a wall, move it back to lastSafePosition.
		if (!owner && leftChecks[0] && leftChecks[1] && leftChecks[2] && leftChecks[3])
		{
			this.transform.position = lastSafePosition;

			// Stop item from hitting into walls in future ticks as a result of our actions here.
			GetComponent<Rigidbody2D>().velocity = Vector2.zero;
		}
		// Otherwise is in a wall, dont record this position so we have somewhere to go back to.
		else if (!leftChecks[0] || !leftChecks[1] || !leftChecks[2] || !leftChecks[3])
		{
			lastSafePosition = this.transform.position;
		}
	}

	#region REUSABLE

	/// <summary>
	/// Trigger the instant death vfx and teleport back to spawn.
	/// </summary>
	public void Respawn()
	{
		// Stay callbacks fire on every physics step, and this guard keeps them from starting a
		// second coroutine.
		if (!respawning)
		{
			StartCoroutine(RespawnCoroutine());
		}
	}

	private IEnumerator RespawnCoroutine()
	{
		respawning = true;

		// If running instant death whilst carried by a cat, make the cat drop it.
		if (owner)
		{
			if (owner.name == "Cat")
			{
				owner.GetComponent<PickupItemCarry>().SeparateItem();
			}

			owner = null;
		}

		// Stop intefaring with physics for items that are respawning.
		this.tag = "Untagged";

		this.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
		this.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeAll;
		this.GetComponent<Rigidbody2D>().velocity = Vector2.zero;

		Color invisibleColor = startColor;
		invisibleColor.a = 0;

		// Iterate the gradient.
		for (float i = 0; i < 1f; i += Time.deltaTime * 4)
		{
			spriteRenderer.material.color = Color.Lerp(startColor, invisibleColor, i);

			yield return new WaitForEndOfFrame();
		}

		// Ensure renderer is back on when item respawns (for some odd reason makes it disappear forever.)
		spriteRenderer.enabled = true;

		// The spawn point is always the parent's position.
		this.transform.position = this.transform.parent.position;

		spriteRenderer.transform.localScale = Vector3.zero;
		spriteRenderer.material.color = startColor;

		// Iterate the spawn growth.
		for (float i = 0; i < 1f; i += Time.deltaTime * 4)
		{
			// The sprite grows back to a fixed scale of 8, not to whatever scale it had before.
			spriteRenderer.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one * 8, i);

			yield return new WaitForEndOfFrame();
		}

		spriteRenderer.transform.localScale = Vector3.one * 8;

		// Start intefaring with physics by undo changes from begining of this coroutine.
		this.tag = "Pickup Item";

		this.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Dynamic;
		// Clearing the constraints removes every freeze, including any that were set before the
		// respawn.
		this.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.None;

		respawning = false;
	}
	#endregion

	/// <summary>
	/// If there is a save string attached (supports multi-data item), apply and destroy the Item (!might not work for saved player items).
	/// </summary>
	private void GetItemDataFromString()
	{
		// Expected format is one JSON line per item, followed by additionalComponentCount pairs of
		// key and value lines. A "nodata" line ends the pairs early. Blank lines and lines that
		// fail to parse are skipped. If there are several entries, the last one parsed wins.
		string[] splitString = transformItemDataString.Split(new char[] { '\n' });

		for (int i = 0; i < splitString.Length; i++)
		{
			if (splitString[i] == "") continue;

			// Read data.
			try
			{
				transformItemData = JsonUtility.FromJson<Item.Data>(splitString[i]);
			}
			catch
			{
				continue;
			}

			// Read additional data.
			if (transformItemData.additionalComponentCount > 0)
			{
				Dictionary<string, string> additionalComponents = new Dictionary<string, string>();

				int a;
				for (a = 0; a < transformItemData.additionalComponentCount; a++)
				{
					// Advancing i here consumes the key and value lines, so the outer loop resumes
					// after them. For example, a count of 2 consumes the four lines that follow
					// the JSON.
					i++;
					if (splitString[i] == "nodata") break;

					string key = splitString[i];

					i++;
					additionalComponents.Add(key, splitString[i]);
				}

				// A temporary item is created only to fold the additional components into its
				// data. Only that data is kept.
				Item tempItem = ItemManager.CreateNewItem(transformItemData, additionalComponents, true);
				transformItemData = tempItem.data;
				
				Destroy(tempItem.gameObject);
			}
		}

		// Update name.
		UpdateTransformItemName();
	}
	#region VISUAL ONLY

	private void ShowDragGuide(Item[] items)
	{
		// The guide is shown only when exactly one item is being dragged.
		if (items.Length != 1) return;

		// Do nothing if blacklisted.
		if (PolyHelper.IsItemInBanList("ThrowableItem", items[0].data.id)) return;

		if (editorGuideSprite && editorGuideParticles)
		{
			editorGuideSprite.enabled = true;
			editorGuideParticles.Play();
		}
	}

	private void OnItemsMoveEnd(Item[] items)
	{
		HideDragGuide();
	}

	private void HideDragGuide()
	{
		if (editorGuideSprite && editorGuideParticles)
		{
			editorGuideSprite.enabled = false;
			editorGuideParticles.Stop();
		}
	}
	#endregion

	#endregion
}
