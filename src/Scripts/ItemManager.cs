/*
 * Runs the item layer of a Unity map editor. One scene instance holds the prefabs and materials,
 * while static lists track placed items, the current selection, clip checks and a summed cost.
 * Each frame, Update reads mouse, touch and modifier keys to select, box-select, duplicate, delete
 * and drag items, and LateUpdate draws the clip overlay and the drag rectangle with
 * Graphics.DrawMesh. Items enter through CreateNewItem, which registers them, adds their cost and
 * clip check and fires callbacks, and DeleteItem undoes those steps. Items round-trip through a
 * line-based text format of JSON lines that GetStringFromAllItems writes and CreateItemsFromString
 * reads back.
 */
using System;
using System.Reflection;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PolyMap
{
	public class ItemManager : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake. The static methods read prefabs, materials and the manager transform
		/// through it, so they need a live instance.
		/// </summary>
		public static ItemManager instance;

		/// <summary>
		/// The last state pushed to all items by SetActiveStateOfAllEditors. New items copy it, and
		/// Update stops handling input while it is Play.
		/// </summary>
		internal static PolyMap.State cachedState;

		private static Camera mainCamera;

		/// <summary>
		/// Indexed by item id. CreateNewItem and CreateNewItemButton reject ids outside this list.
		/// </summary>
		[SerializeField] public List<GameObject> itemPrefabs;

		/// <summary>
		/// Update needs AllowEditing, while SelectItem and the box rectangle in LateUpdate also
		/// need AllowSelecting.
		/// </summary>
		public static bool AllowEditing { get; set; } = false;
		public static bool AllowSelecting { get; set; } = false;

		/// <summary>
		/// Parent for newly instantiated items; while it is null they are created at the scene
		/// root.
		/// </summary>
		public static Transform ItemsParent { get; set; } = null;

		/// <summary>
		/// Static callbacks for listeners. OnDestroy clears all of them except
		/// ItemClipStatusUpdatedAction, so a later manager starts without stale subscribers.
		/// </summary>
		public static Action<Item> ItemCreatedAction;

		public static Action<Item> ItemCreatedByUserAction;

		public static Action<Item> ItemDestroyedAction;

		public static Action<Item[]> ItemsMoveStartAction;
		public static Action<Item[]> ItemsMoveEndAction;

		public static Action<Item> StartItemEdit;
		public static Action<Item> EndItemEdit;

		public static Action<bool> ItemClipStatusUpdatedAction;

		public static Action<Item, List<Point.StorableData>> ShapeUpdateStartAction;
		public static Action<Item, List<Point.StorableData>> ShapeUpdateEndAction;

		/// <summary>
		/// Registry of non-ghost items. CreateNewItem and DeleteItem keep the cost total and the
		/// clip check list in step with it.
		/// </summary>
		internal static List<Item> Items { get; } = new List<Item>();

		public static List<Item> SelectedItems { get; private set; } = new List<Item>();
		/// <summary>
		/// Sum of GetCostOfItem over registered items. IsMaximumItemCostExceeded fails only when
		/// this is strictly above 2000, so exactly 2000 still passes.
		/// </summary>
		public static int CombinedItemCost { get; private set; } = 0;
		public static readonly int MaxCombinedItemCost = 2000;

		/// <summary>
		/// Viewport coordinates, so (0.5, 0.5) places button-created items at the centre of the
		/// camera view.
		/// </summary>
		private static Vector2 itemSpawnPosition = new Vector2(0.5f, 0.5f);

		/// <summary>
		/// Local positions captured on press, in the same order as SelectedItems. The grid-locked
		/// drag indexes both lists with one index, so the selection must not change during a drag.
		/// </summary>
		private static List<Vector2> itemMovementStartPositions = new List<Vector2>();
		internal static bool allowItemMovement = true;

		/// <summary>
		/// moving is set when a drag starts and cleared on release after the finish callbacks run.
		/// selectionMadeCurrentMouseDown marks that this press added an item, so the matching
		/// release does not toggle it off again. mouseDownOverNothing marks a press on empty space,
		/// which turns the drag into a box selection instead of a move.
		/// </summary>
		private static bool moving = false;
		private static bool selectionMadeCurrentMouseDown = false;
		private static bool mouseDownOverNothing = false;
		private static bool multiselecting = false;
		public static bool lockingToGrid = false;

		/// <summary>
		/// Inspector-assigned assets that the static draw calls reach through instance.
		/// </summary>
		[SerializeField] private Material selectedItemsMaterial;
		public static Mesh cachedSelectedItemsMesh;
		[SerializeField] private Material selectionMaterial;
		public static Mesh cachedSelectionMesh { get; private set; }

		[SerializeField] private Material clipIndicatorMaterial;
		public static Mesh cachedClipIndicatorMesh;
		[SerializeField] private Mesh lockGuideMesh;
		[SerializeField] private Material lockGuideMaterial;

		/// <summary>
		/// Clip count from the previous UpdateClipIndicatorMesh run. ItemClipStatusUpdatedAction
		/// fires only when the new count differs from it.
		/// </summary>
		private static int clipCountLastFrame = 0;
		private static List<ItemClipCheck> clipChecks = new List<ItemClipCheck>();

		/// <summary>
		/// A newer manager replaces the older one by destroying its object. When the old OnDestroy
		/// runs, instance already points here, so it leaves the static state alone.
		/// </summary>
		void Awake()
		{
			if (instance)
			{
				Destroy(instance.gameObject);
			}

			instance = this;
			mainCamera = Camera.main;
		}

		/// <summary>
		/// Static fields outlive the component, so the current manager resets the lists, flags and
		/// callbacks here. Without this, a reloaded scene would inherit stale items and
		/// subscribers.
		/// </summary>
		private void OnDestroy()
		{
			if (instance != this) return;

			AllowEditing = false;
			AllowSelecting = false;

			ItemsParent = null;

			cachedState = State.Editor;

			Items.Clear();
			// Setting Capacity to 0 releases the backing array as well as the entries.
			Items.Capacity = 0;

			SelectedItems = new List<Item>();
			CombinedItemCost = 0;

			clipChecks.Clear();
			clipChecks.Capacity = 0;

			clipCountLastFrame = 0;

			ItemCreatedAction = null;
			ItemCreatedByUserAction = null;
			ItemDestroyedAction = null;
			ItemsMoveStartAction = null;
			ItemsMoveEndAction = null;
			StartItemEdit = null;
			EndItemEdit = null;
			ShapeUpdateStartAction = null;
			ShapeUpdateEndAction = null;

			itemMovementStartPositions = new List<Vector2>();

			allowItemMovement = true;
			moving = false;
			selectionMadeCurrentMouseDown = false;
			mouseDownOverNothing = false;
			multiselecting = false;
			lockingToGrid = false;
		}

		private void Update()
		{
			// Input is handled only in an editing state other than Play, after the window had
			// focus last frame, and while the pointer is not over UI.
			if (!AllowEditing || cachedState == PolyMap.State.Play) return;
			if (!PolyHelper.applicationFocusedLastFrame) return;
			if (EventSystem.current.IsPointerOverGameObject()) return;

			CheckModifierKeys();

			// Looked up once, so the press and release handling in this frame see the same item.
			Item itemInFront = GetProminentItemInFrontOfMouse();

			// Alt clears the whole selection. While Alt is held, LateUpdate also skips the
			// rectangle and release skips box selection.
			if (Input.GetKeyDown(KeyCode.LeftAlt) || Input.GetKeyDown(KeyCode.RightAlt))
			{
				DeselectAllItems();
			}

			// On press, an unselected item under the pointer is selected, replacing the selection
			// unless Shift is held. A press on empty space (no point or point adder) clears the
			// selection and starts a possible box selection. With touch, this happens only in
			// Default mode.
			if (Input.GetMouseButtonDown(0) || (Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Began))
			{
				if (PolyHelper.touchControlMode == PolyHelper.TouchControlMode.Default || !PolyHelper.UsingTouchControls)
				{
					if (itemInFront)
					{
						if (!SelectedItems.Contains(itemInFront))
						{
							SelectItem(itemInFront, true, !multiselecting);

							selectionMadeCurrentMouseDown = true;
						}

						mouseDownOverNothing = false;
					}
					else if (!PointOrPointAdderInFrontOfPointer())
					{
						DeselectAllItems();
						mouseDownOverNothing = true;
					}
				}
			}

			if (Input.GetMouseButtonUp(0) || (Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Ended))
			{
				// Ending a drag gives each selected item its finish callback. A single dragged
				// item is also reported to whichever item lies beneath it, and the dragged item
				// itself is ignored in that lookup.
				if (moving)
				{
					for (int i = 0; i < SelectedItems.Count; i++)
					{
						if (SelectedItems[i])
						{
							Item item = SelectedItems[i];

							item.ItemMoveFinishAction?.Invoke();

							if (SelectedItems.Count == 1)
							{
								Item itemUnder = GetProminentItemInFrontOfMouse(false, SelectedItems);

								if (itemUnder)
								{
									itemUnder.ItemDraggedOnTopAction?.Invoke(item);
								}
							}
						}
					}

					ItemsMoveEndAction?.Invoke(SelectedItems.ToArray());

					moving = false;
				}

				// A click without a drag toggles an already selected item off. The press and
				// release positions must match exactly, and the item must not have been selected
				// by this same press. Without Shift, items with deselectOnMouseUp are dropped on
				// any release.
				if (itemInFront && !PointOrPointAdderInFrontOfPointer())
				{
					if (multiselecting)
					{
						if (!selectionMadeCurrentMouseDown && (PolyHelper.pointerPositionLastPointerDown == PolyHelper.pointerPosition))
						{
							DeselectItem(itemInFront);
						}
					}
					else
					{
						if (itemInFront.deselectOnMouseUp)
						{
							DeselectItem(itemInFront);
						}
						else if (!itemInFront.deselectOnMouseUp && !selectionMadeCurrentMouseDown && (PolyHelper.pointerPositionLastPointerDown == PolyHelper.pointerPosition))
						{
							DeselectItem(itemInFront);
						}
					}
				}

				if (mouseDownOverNothing)
				{
					// Box selection needs more than 50 screen units between press and release. A
					// press at (100,100) released at (140,130) is exactly 50 and does nothing,
					// while (160,100) is 60 and selects. On touch, panning or zooming the camera
					// during the gesture cancels it.
					if ((PolyHelper.pointerPositionLastPointerDown - PolyHelper.pointerPosition).magnitude > 50f)
					{
						if ((PolyHelper.UsingTouchControls && !EditorCamera.HasTouchMoved && !EditorCamera.HasZoomed) || !PolyHelper.UsingTouchControls)
						{
							if (!Input.GetKey(KeyCode.LeftAlt) && !Input.GetKey(KeyCode.RightAlt))
							{
								SelectItemsInsideSelectedArea();
							}
						}
					}
				}

				mouseDownOverNothing = false;
				selectionMadeCurrentMouseDown = false;
			}

			// A press on empty space reserves the drag for box selection, so duplicate, delete and
			// move handling are skipped until release.
			if (!mouseDownOverNothing)
			{
				ItemManipulation();
				MoveSelectedItems();
			}
		}

		private void LateUpdate()
		{
			// Runs before the editing checks, so the clip overlay appears in Editor state even
			// with editing off. DrawMesh renders only for the current frame, so it is repeated
			// every frame.
			if (cachedState == PolyMap.State.Editor)
			{
				DrawClipIndicatorMesh();
			}

			if (!AllowEditing || !AllowSelecting || cachedState == PolyMap.State.Play) return;
			if (!PolyHelper.applicationFocusedLastFrame) return;
			if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) return;

			if (mouseDownOverNothing)
			{
				// The rectangle appears once the drag covers more than 0.5 world units. This
				// threshold is separate from the 50 screen units Update needs before it actually
				// selects.
				if ((Input.GetMouseButton(0) || Input.touchCount == 1) &&
					(mainCamera.ScreenToWorldPoint(PolyHelper.pointerPositionLastPointerDown) - mainCamera.ScreenToWorldPoint(PolyHelper.pointerPosition)).magnitude > 0.5f)
				{
					if ((PolyHelper.UsingTouchControls && Input.touchCount == 1) || !PolyHelper.UsingTouchControls)
					{
						if ((PolyHelper.UsingTouchControls && !EditorCamera.HasTouchMoved && !EditorCamera.HasZoomed) || !PolyHelper.UsingTouchControls)
						{
							UpdateSelectionMesh();
						}
					}
				}
			}
		}

		/// <summary>
		/// Destroys every registered item object and the cached meshes. It then rebuilds the clip
		/// mesh from the now empty check list, which sends false through
		/// ItemClipStatusUpdatedAction if clips were present before.
		/// </summary>
		private static void Reset()
		{
			foreach (Item item in Items)
			{
				if (item)
				{
					Destroy(item.gameObject);
				}
			}

			Items.Clear();
			clipChecks.Clear();

			CombinedItemCost = 0;

			Destroy(cachedClipIndicatorMesh);
			Destroy(cachedSelectionMesh);
			Destroy(cachedSelectedItemsMesh);

			UpdateClipIndicatorMesh();

			Debug.Log("[PolyMap] Item manager has been reset.");
		}

		/// <summary>
		/// Shift is read as held each frame. Grid locking follows Control or Command key events
		/// instead, so it stays on from key down until key up.
		/// </summary>
		private static void CheckModifierKeys()
		{
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
			{
				multiselecting = true;
			}
			else
			{
				multiselecting = false;
			}

			if (Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl) ||
				Input.GetKeyDown(KeyCode.LeftCommand) || Input.GetKeyDown(KeyCode.RightCommand))
			{
				lockingToGrid = true;
			}

			if (Input.GetKeyUp(KeyCode.LeftControl) || Input.GetKeyUp(KeyCode.RightControl) ||
				Input.GetKeyUp(KeyCode.LeftCommand) || Input.GetKeyUp(KeyCode.RightCommand))
			{

				lockingToGrid = false;
			}
		}

		/// <summary>
		/// Destroys only items whose direct parent is mapParent, yet clears the registry, clip
		/// checks and cost for all items.
		/// </summary>
		internal static void RemoveItemsFromMap(GameObject mapParent)
		{
			foreach (Item item in Items)
			{
				if (item && item.transform.parent.gameObject == mapParent)
				{
					Destroy(item.gameObject);
				}
			}

			Items.Clear();
			clipChecks.Clear();

			CombinedItemCost = 0;
		}

		/// <summary>
		/// Does nothing when both the editing flag and the state already match; otherwise it pushes
		/// the state to all items.
		/// </summary>
		internal static void SetEditingState(bool setTo, State itemState)
		{
			if (setTo == AllowEditing && itemState == cachedState) return;

			AllowEditing = setTo;

			SetActiveStateOfAllEditors(itemState);
		}

		/// <summary>
		/// Entering Editor or Play empties the selection first, so no selection carries over a mode
		/// switch. Every registered item then receives the state, and cachedState records it for
		/// items created later.
		/// </summary>
		private static void SetActiveStateOfAllEditors(State setTo)
		{
			if (setTo == State.Editor || setTo == State.Play)
			{
				DeselectAllItems();
			}

			foreach (Item item in Items)
			{
				item?.SetState(setTo);
			}

			cachedState = setTo;
		}

		/// <summary>
		/// Collects Item components among the objects under the pointer and picks one. With
		/// mustHaveEditingAllowed, the last one with allowEditing wins. Otherwise the first item
		/// with data.id 3, or the first non-Shape item, wins at once; if every candidate is a
		/// shape, the last one is returned. A point or point adder under the pointer gives null,
		/// and itemsToIgnore are skipped.
		/// </summary>
		internal static Item GetProminentItemInFrontOfMouse(bool mustHaveEditingAllowed = false, List<Item> itemsToIgnore = null)
		{
			if (PolyHelper.pointInFrontOfPointer || PolyHelper.pointAdderInFrontOfPointer) return null;

			List<Item> itemsInFrontOfMouse = new List<Item>();
			PolyHelper.gameObjectsInFrontOfPointer.ForEach(new Action<GameObject>((GameObject item) => { if (item?.GetComponent<Item>()) itemsInFrontOfMouse.Add(item.GetComponent<Item>()); }));

			if (PolyHelper.gameObjectsInFrontOfPointer.Count == 0) return null;

			Item prominentItem = null;
			foreach (Item itemInFront in itemsInFrontOfMouse)
			{
				if (itemsToIgnore?.Count > 0 && itemsToIgnore.Contains(itemInFront)) continue;

				if (mustHaveEditingAllowed)
				{
					if (itemInFront.GetComponent<Item>().allowEditing)
					{
						prominentItem = itemInFront.GetComponent<Item>();
					}
				}
				else
				{
					if (itemInFront.data.id == 3)
					{
						prominentItem = itemInFront.GetComponent<Item>();
						break;
					}

					if (!itemInFront.GetComponent<Shape>())
					{
						prominentItem = itemInFront.GetComponent<Item>();
						break;
					}

					prominentItem = itemInFront.GetComponent<Item>();
				}
			}

			return prominentItem;
		}

		/// <summary>
		/// Tells you if the pointer is hovering over a point or a point adder.
		/// </summary>
		private static bool PointOrPointAdderInFrontOfPointer()
		{
			return PolyHelper.pointAdderInFrontOfPointer || PolyHelper.pointInFrontOfPointer;
		}

		public static void SelectItem(Item item, bool forceSelection = false, bool removeAllPreviousSelections = false)
		{
			// Selection is refused while AllowSelecting is off and, unless forced, while a point
			// or point adder is under the pointer. Already selected items return early without a
			// mesh rebuild.
			if (!AllowSelecting) return;
			if (!forceSelection && PointOrPointAdderInFrontOfPointer()) return;
			if (SelectedItems.Contains(item)) return;

			if (removeAllPreviousSelections)
			{
				DeselectAllItems();
			}

			if (item != null)
			{
				SelectedItems.Add(item);

				item.ItemSelectedAction?.Invoke();
			}

			UpdateSelectedItemsMesh();
		}

		private static void DeselectItem(Item item)
		{
			// Items not in the selection are ignored. The deselect callback fires before removal,
			// and the capacity is trimmed to the remaining count.
			if (!SelectedItems.Contains(item)) return;

			item.ItemDeselectedAction?.Invoke();

			SelectedItems.Remove(item);
			SelectedItems.Capacity = SelectedItems.Count;

			UpdateSelectedItemsMesh();
		}

		public static void DeselectAllItems()
		{
			// Deselects items one at a time so each gets its callback. It then destroys the
			// highlight mesh and rebuilds it, which leaves an empty mesh.
			while (SelectedItems.Count > 0)
			{
				DeselectItem(SelectedItems[0]);
			}

			Destroy(cachedSelectedItemsMesh);

			SelectedItems.Clear();
			SelectedItems.Capacity = 0;

			UpdateSelectedItemsMesh();
		}

		/// <summary>
		/// Creates (or updates) a the mesh of all of the currently selected items.
		/// </summary>
		public static void UpdateSelectedItemsMesh()
		{
			// Merges the visuals of all selected items into one mesh and draws it for the current
			// frame only. Callers such as MoveSelectedItems repeat this every frame they run to
			// keep the highlight visible.
			if (!cachedSelectedItemsMesh)
			{
				cachedSelectedItemsMesh = new Mesh();
			}

			List<Mesh> meshes = new List<Mesh>();
			List<Mesh> meshesToDestroy = new List<Mesh>();
			List<Transform> transforms = new List<Transform>();

			for (int i = 0; i < SelectedItems.Count; i++)
			{
				// Sprites!
				if (!SelectedItems[i].GetComponent<Shape>())
				{
					// Non-shape items contribute their enabled sprites on the object and its
					// children, excluding point and point adder handles.
					List<SpriteRenderer[]> sprites = new List<SpriteRenderer[]>();
					sprites.Add(SelectedItems[i].GetComponents<SpriteRenderer>());
					sprites.Add(SelectedItems[i].GetComponentsInChildren<SpriteRenderer>());

					foreach (var spriteArray in sprites)
					{
						foreach (var sprite in spriteArray)
						{
							if (sprite.enabled && sprite.sprite && !sprite.GetComponent<Point>() && !sprite.GetComponent<PointAdder>())
							{
								Mesh mesh = new Mesh();
								// Sprite vertices are Vector2 and triangle indices are ushort, so
								// both are converted for Mesh.
								mesh.vertices = Array.ConvertAll(sprite.sprite.vertices, v => (Vector3)v);
								mesh.uv = sprite.sprite.uv;
								mesh.triangles = Array.ConvertAll(sprite.sprite.triangles, t => (int)t);

								meshes.Add(mesh);
								// These meshes are created here, so they are tracked separately
								// and destroyed after combining. MeshFilter meshes belong to the
								// items and are not destroyed.
								meshesToDestroy.Add(mesh);
								transforms.Add(sprite.transform);
							}
						}
					}
				}
				// Meshes!
				else
				{
					List<MeshFilter[]> meshFilters = new List<MeshFilter[]>();
					meshFilters.Add(SelectedItems[i].GetComponents<MeshFilter>());

					if (!SelectedItems[i].GetComponent<Shape>())
					{
						meshFilters.Add(SelectedItems[i].GetComponentsInChildren<MeshFilter>());
					}

					foreach (var meshFilterArray in meshFilters)
					{
						foreach (var meshFilter in meshFilterArray)
						{
							meshes.Add(meshFilter.mesh);
							transforms.Add(meshFilter.transform);
						}
					}
				}
			}

			Matrix4x4 worldPosMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);
			// The combined mesh is drawn with an identity matrix, so placement must come from the
			// transforms passed to GetCombinedMesh.
			cachedSelectedItemsMesh = PolyHelper.GetCombinedMesh(meshes.ToArray(), transforms.ToArray(), ref cachedSelectedItemsMesh);

			Graphics.DrawMesh(cachedSelectedItemsMesh, worldPosMatrix, instance.selectedItemsMaterial, 0);

			for (int i = 0; i < meshesToDestroy.Count; i++)
			{
				Destroy(meshesToDestroy[i]);
			}
		}

		/// <summary>
		/// Creates (or updates) a the mesh of a selection area (shown when dragging around a box).
		/// </summary>
		private static void UpdateSelectionMesh()
		{
			// Rebuilt from scratch each frame of a box drag, and the previous mesh is destroyed
			// first. The corners run press point, (current x, press y), current point, (press x,
			// current y), so they stay in perimeter order whichever way the drag goes.
			if (cachedSelectionMesh)
			{
				Destroy(cachedSelectionMesh);
			}

			Vector2[] verts = new Vector2[4];

			Vector3 mousePos = mainCamera.ScreenToWorldPoint(PolyHelper.pointerPosition);
			Vector3 mousePosLastMouseDown = mainCamera.ScreenToWorldPoint(PolyHelper.pointerPositionLastPointerDown);

			verts[0] = mousePosLastMouseDown;
			verts[1] = new Vector2(mousePos.x, mousePosLastMouseDown.y);
			verts[2] = mousePos;
			verts[3] = new Vector2(mousePosLastMouseDown.x, mousePos.y);

			Vector3[] vec3Verts = new Vector3[4];
			for (int i = 0; i < 4; i++)
			{
				vec3Verts[i] = verts[i];
			}

			Triangulator tr = new Triangulator(verts);
			int[] tris = tr.Triangulate();

			// The UVs reuse the world-space corner positions.
			cachedSelectionMesh = new Mesh()
			{
				vertices = vec3Verts,
				uv = verts,
				triangles = tris
			};
			cachedSelectionMesh.RecalculateNormals();
			cachedSelectionMesh.RecalculateBounds();

			Matrix4x4 worldPosMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);
			Graphics.DrawMesh(cachedSelectionMesh, worldPosMatrix, instance.selectionMaterial, 0);
		}

		/// <summary>
		/// Creates (or updates) a the mesh of items that int together and are considered "clipping" with each other. Use this before ever calling DrawClipIndicatorMesh().
		/// </summary>
		public static void UpdateClipIndicatorMesh()
		{
			// Builds one outline mesh per clip check whose Check() passes, merges them into
			// cachedClipIndicatorMesh, and frees the temporary meshes. It must run whenever items
			// move or the check list changes, because DrawClipIndicatorMesh only redraws the
			// cached result.
			if (!cachedClipIndicatorMesh)
			{
				cachedClipIndicatorMesh = new Mesh();
			}

			List<Mesh> meshes = new List<Mesh>();
			List<Transform> transforms = new List<Transform>();

			foreach (var clipCheck in clipChecks)
			{
				if (clipCheck && clipCheck.Check())
				{
					Vector2[] verts = new Vector2[0];

					#region Vert calculation
					if (clipCheck.GetCollider().GetType() == typeof(BoxCollider2D))
					{
						// Box outline: the collider size centred on the transform position. For
						// example, size (2,1) at (5,5) gives corners from (4,4.5) to (6,5.5).
						Vector2 size = (clipCheck.GetCollider() as BoxCollider2D).size;
						verts = new Vector2[4];
						verts[0] = new Vector2(clipCheck.transform.position.x - size.x / 2f,
											   clipCheck.transform.position.y - size.y / 2f);
						verts[1] = new Vector2(clipCheck.transform.position.x + size.x / 2f,
											   clipCheck.transform.position.y - size.y / 2f);
						verts[2] = new Vector2(clipCheck.transform.position.x + size.x / 2f,
											   clipCheck.transform.position.y + size.y / 2f);
						verts[3] = new Vector2(clipCheck.transform.position.x - size.x / 2f,
											   clipCheck.transform.position.y + size.y / 2f);
					}
					else if (clipCheck.GetCollider().GetType() == typeof(CircleCollider2D))
					{
						// Circle colliders become a 30-vertex ring built from the collider radius
						// around the transform position.
						int vertsCount = 30;
						float colliderRadius = (clipCheck.GetCollider() as CircleCollider2D).radius;
						verts = new Vector2[vertsCount];
						Vector3 forward = Vector3.forward;

						for (int i = 0; i < vertsCount; i++)
						{
							Vector3 rotatedForward = (Quaternion.Euler(new Vector3(360f / vertsCount * i * forward.x,
																				   360f / vertsCount * i * forward.y,
																				   360f / vertsCount * i * forward.z)) * Vector3.one - forward).normalized;
							verts[i] = clipCheck.transform.position + (Quaternion.identity * (rotatedForward * colliderRadius));
						}
					}
					else if (clipCheck.GetCollider().GetType() == typeof(PolygonCollider2D))
					{
						// Polygon points are offset by the object's position only.
						Vector2[] points = (clipCheck.GetCollider() as PolygonCollider2D).points;
						verts = new Vector2[points.Length];
						for (int i = 0; i < verts.Length; i++)
						{
							verts[i] = points[i] + (Vector2)clipCheck.transform.position;
						}
					}

					Vector3[] vec3Verts = new Vector3[verts.Length];
					for (int i = 0; i < verts.Length; i++)
					{
						vec3Verts[i] = verts[i];
					}
					#endregion

					// Triangulate
					Triangulator tr = new Triangulator(verts);
					int[] tris = tr.Triangulate();

					Mesh mesh = new Mesh()
					{
						vertices = vec3Verts,
						uv = verts,
						triangles = tris
					};
					mesh.RecalculateNormals();
					mesh.RecalculateBounds();

					meshes.Add(mesh);
					// Every part is paired with the manager's transform rather than the clipping
					// item's, because the vertices already include the item position.
					transforms.Add(instance.transform);
				}
			}

			// Status is reported only when the count changes. Going from 0 to 2 sends true, 2 to 1
			// sends true again, and 1 to 0 sends false.
			if (meshes.Count != clipCountLastFrame)
			{
				ItemClipStatusUpdatedAction?.Invoke(meshes.Count > 0);
			}

			clipCountLastFrame = meshes.Count;

			cachedClipIndicatorMesh = PolyHelper.GetCombinedMesh(meshes.ToArray(), transforms.ToArray(), ref cachedClipIndicatorMesh);

			for (int i = 0; i < meshes.Count; i++)
			{
				// DestroyImmediate frees the temporary meshes now instead of at the end of the
				// frame; this method runs every frame during a drag.
				DestroyImmediate(meshes[i], true);
			}
		}

		/// <summary>
		/// Draws a mesh of items that int together and are considered "clipping" with each other. You must call UpdateClipIndicatorMesh() before this.
		/// </summary>
		public static void DrawClipIndicatorMesh()
		{
			// Nothing is drawn until a clip mesh exists. The draw lasts one frame, so LateUpdate
			// calls this each frame in Editor state.
			if (!cachedClipIndicatorMesh) return;

			Matrix4x4 worldPosMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);
			Graphics.DrawMesh(cachedClipIndicatorMesh, worldPosMatrix, instance.clipIndicatorMaterial, 0);
		}

		public static bool AreItemsClipping()
		{
			foreach (var clipCheck in clipChecks)
			{
				// Destroyed checks still in the list fail the Unity null test and are skipped.
				if (clipCheck && clipCheck.Check()) return true;
			}

			return false;
		}

		public static int GetClippingItemCount()
		{
			int result = 0;

			foreach (var clipCheck in clipChecks)
			{
				if (clipCheck && clipCheck.Check())
					result++;
			}

			return result;
		}

		public static Item[] GetClippingItems()
		{
			// Collects the Item on each clipping check's object, so the array length matches
			// GetClippingItemCount.
			List<Item> clippingItems = new List<Item>();

			foreach (var clipCheck in clipChecks)
			{
				if (clipCheck && clipCheck.Check())
					clippingItems.Add(clipCheck.GetComponent<Item>());
			}

			return clippingItems.ToArray();
		}

		public static bool IsMaximumItemCostExceeded()
		{
			return CombinedItemCost > MaxCombinedItemCost;
		}

		public static bool AreChecksFailing()
		{
			// True when any item clips or the cost limit is exceeded.
			return AreItemsClipping() || IsMaximumItemCostExceeded();
		}

		/// <summary>
		/// Selects any items inside the currently selected area.
		/// </summary>
		private static void SelectItemsInsideSelectedArea()
		{
			Vector3 mousePos = mainCamera.ScreenToWorldPoint(PolyHelper.pointerPosition);
			Vector3 mousePosLastMouseDown = mainCamera.ScreenToWorldPoint(PolyHelper.pointerPositionLastPointerDown);
			// The rect may have a negative width or height. Contains with allowInverse true
			// accepts this, so a press at world (5,5) released at (2,1) covers x from 2 to 5 and y
			// from 1 to 5.
			Rect selectionArea = new Rect(mousePosLastMouseDown.x, mousePosLastMouseDown.y, mousePos.x - mousePosLastMouseDown.x, mousePos.y - mousePosLastMouseDown.y);

			foreach (Item item in Items)
			{
				// A shape counts as inside if any one of its points is inside; other items use
				// their transform position. Items that are already selected are toggled off, so
				// box-dragging over a selection inverts it.
				Shape asShape = item.GetComponent<Shape>();
				if (asShape)
				{
					foreach (Point point in asShape.Points)
					{
						if (selectionArea.Contains(point.storableData.position, true))
						{
							if (SelectedItems.Contains(item))
							{
								DeselectItem(item);
							}
							else
							{
								SelectItem(item, true);
							}

							// Stops at the first point inside, so each shape is toggled only once.
							break;
						}
					}
				}
				else
				{
					if (selectionArea.Contains(item.transform.position, true))
					{
						if (SelectedItems.Contains(item))
						{
							DeselectItem(item);
						}
						else
						{
							SelectItem(item, true);
						}
					}
				}
			}
		}

		private static void MoveSelectedItems()
		{
			// Dragging is blocked while the pointer is outside the window, while movement is
			// disabled, and when this press has just added an item to a multi-selection.
			if (PolyHelper.IsMouseOutsideWindow()) return;
			if (!allowItemMovement) return;
			if (selectionMadeCurrentMouseDown && SelectedItems.Count > 1) return;

			// Begin dragging items
			if (Input.GetMouseButtonDown(0) || (Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Began))
			{
				if (PointOrPointAdderInFrontOfPointer()) return;

				// Start positions are recorded in selection order, so the grid branch can place
				// each item relative to where it began.
				itemMovementStartPositions.Clear();
				for (int i = 0; i < SelectedItems.Count; i++)
				{
					itemMovementStartPositions.Add(SelectedItems[i].transform.localPosition);
				}

				for (int i = 0; i < SelectedItems.Count; i++)
				{
					SelectedItems[i].ItemMoveStartAction?.Invoke();
				}

				moving = true;

				if (SelectedItems != null && SelectedItems.Count > 0)
				{
					ItemsMoveStartAction?.Invoke(SelectedItems.ToArray());
				}
			}

			// Keep dragging items
			if (!PolyHelper.pointerDownThisFrame)
			{
				if (Input.GetMouseButton(0) || (Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Moved))
				{
					if (lockingToGrid)
					{
						if (PolyHelper.pointerDelta != Vector2.zero)
						{
							// Grid mode measures the whole drag from the press point and rounds it
							// to whole units. A drag from world (0,0) to (2.6,-1.2) gives a
							// distance of (-2.6,1.2), rounded to (-3,1); subtracting it moves
							// items by (3,-1) from their start.
							Vector2 distance = (Vector2)mainCamera.ScreenToWorldPoint(PolyHelper.pointerPositionLastPointerDown) - PolyHelper.pointerPositionInWorldSpace;
							Vector2 mouseDelta = new Vector2(Mathf.Round(distance.x), Mathf.Round(distance.y));

							for (int i = 0; i < SelectedItems.Count; i++)
							{
								// Shapes keep their fractional start position, and only the offset
								// is whole. Other items also have their start rounded, so they
								// land on integer coordinates.
								if (SelectedItems[i].GetComponent<Shape>())
								{
									Vector3 posDif = itemMovementStartPositions[i] - mouseDelta - (Vector2)SelectedItems[i].transform.localPosition;
									SelectedItems[i].transform.localPosition += posDif;

									SelectedItems[i].ItemMovedAction?.Invoke(posDif);
								}
								else
								{
									Vector2 newPosition = new Vector2(
										Mathf.Round(itemMovementStartPositions[i].x),
										Mathf.Round(itemMovementStartPositions[i].y)
									) - mouseDelta;

									Vector3 posDif = newPosition - (Vector2)SelectedItems[i].transform.localPosition;

									// Items already on their target cell are left alone, so
									// ItemMovedAction fires only on an actual step.
									if (posDif != Vector3.zero)
									{
										if (SelectedItems[i].data.id == 4) // Gates float 0.5f above their center line on the Y axis
										{
											posDif += new Vector3(0f, 0.5f, 0f); // Offset the difference by that
										}

										SelectedItems[i].transform.localPosition += posDif;

										SelectedItems[i].ItemMovedAction?.Invoke(posDif);
									}
								}
							}
						}

						for (int i = 0; i < SelectedItems.Count; i++)
						{
							if (!SelectedItems[i].GetComponent<Shape>())
							{
								// Draws an 11 by 11 grid of crosses around each non-shape item,
								// because pointCount 6 spans the rounded position minus 5 to plus
								// 5. The length scales with orthographicSize, so the crosses keep
								// their screen size as the camera zooms.
								const float thickness = 1.0f;
								float length = mainCamera.orthographicSize * 0.005f;
								int pointCount = 6;
								Vector3 pos = SelectedItems[i].transform.localPosition;

								for (int x = Mathf.RoundToInt(pos.x) - pointCount + 1; x < Mathf.RoundToInt(pos.x) + pointCount; x++)
								{
									for (int y = Mathf.RoundToInt(pos.y) - pointCount + 1; y < Mathf.RoundToInt(pos.y) + pointCount; y++)
									{
										Matrix4x4 matrixHorizontal = Matrix4x4.TRS(new Vector3(x, y, -5), Quaternion.identity, new Vector3(length, thickness, 1));
										Matrix4x4 matrixVertical = Matrix4x4.TRS(new Vector3(x, y, -5), Quaternion.identity, new Vector3(thickness, length, 1));

										Graphics.DrawMesh(instance.lockGuideMesh, matrixHorizontal, instance.lockGuideMaterial, 0);
										Graphics.DrawMesh(instance.lockGuideMesh, matrixVertical, instance.lockGuideMaterial, 0);
									}
								}
							}
						}
					}
					else
					{
						for (int i = 0; i < SelectedItems.Count; i++)
						{
							// Free dragging applies the negated pointerDelta each frame and
							// reports that same offset to the item.
							SelectedItems[i].transform.localPosition -= (Vector3)PolyHelper.pointerDelta;

							SelectedItems[i].ItemMovedAction?.Invoke(-(Vector3)PolyHelper.pointerDelta);
						}
					}
				}

				// Both meshes are rebuilt on every frame without a new press, whether or not
				// anything moved, which keeps the highlight and clip overlay drawn.
				UpdateClipIndicatorMesh();
				UpdateSelectedItemsMesh();
			}
		}

		private static void ItemManipulation()
		{
			// Duplicate and delete are ignored while a point or point adder is under the pointer.
			// On touch, they are also ignored when no finger is down or the finger has just
			// lifted.
			if (PointOrPointAdderInFrontOfPointer()) return;

			if (PolyHelper.UsingTouchControls && (Input.touchCount == 0 || Input.GetTouch(0).phase == TouchPhase.Ended)) return;

			if ((!PolyHelper.UsingTouchControls && Input.GetKeyDown(KeyCode.D)))
			{
				if (!Globals.IsAnyTextFieldSelected())
				{
					if (SelectedItems.Count > 0)
					{
						Item[] duplicatedItemsSelectedItems = new Item[SelectedItems.Count];
						// The selection is copied first because DuplicateItem goes through
						// CreateItemsFromString, whose state change can deselect every item while
						// this loop runs.
						SelectedItems.CopyTo(duplicatedItemsSelectedItems);

						List<Item> newDuplicatedItems = new List<Item>();

						foreach (Item item in duplicatedItemsSelectedItems)
						{
							newDuplicatedItems.Add(DuplicateItem(item));
						}

						// The copies then replace the originals as the selection.
						DeselectAllItems();

						foreach (Item item in newDuplicatedItems)
						{
							SelectItem(item, true);
						}
					}
					else
					{
						// With nothing selected, D duplicates the item under the pointer without
						// selecting it.
						if (PolyHelper.GetItemInFrontOfPointerAndInList(Items))
						{
							DuplicateItem(PolyHelper.GetItemInFrontOfPointerAndInList(Items));
						}
					}
				}
			}
			else if ((PolyHelper.UsingTouchControls && PolyHelper.touchControlMode == PolyHelper.TouchControlMode.Duplicate && Input.touchCount > 0 && PolyHelper.pointerDownThisFrame))
			{
				if (SelectedItems.Count > 0)
				{
					Item[] duplicatedItemsSelectedItems = new Item[SelectedItems.Count];
					SelectedItems.CopyTo(duplicatedItemsSelectedItems);

					List<Item> newDuplicatedItems = new List<Item>();

					foreach (Item item in duplicatedItemsSelectedItems)
					{
						newDuplicatedItems.Add(DuplicateItem(item));
					}

					DeselectAllItems();

					foreach (Item item in newDuplicatedItems)
					{
						SelectItem(item, true);
					}
				}
				else
				{
					if (PolyHelper.GetItemInFrontOfPointerAndInList(Items))
					{
						DuplicateItem(PolyHelper.GetItemInFrontOfPointerAndInList(Items));
					}
				}
			}

			if (PolyHelper.UsingTouchControls)
			{
				// Touch Delete mode passes noShapeSelectionCheck as true, so shapes are deleted
				// without being selected first. Right-click passes false, so a shape must already
				// be selected.
				if (PolyHelper.touchControlMode == PolyHelper.TouchControlMode.Delete)
				{
					Item itemInFront = PolyHelper.GetItemInFrontOfPointerAndInList(Items);
					if (itemInFront && itemInFront.canDestroyWithMouseClick)
					{
						DeleteItem(itemInFront, true);
					}
				}
			}
			else
			{
				if (Input.GetMouseButtonDown(1))
				{
					Item itemInFront = PolyHelper.GetItemInFrontOfPointerAndInList(Items);
					if (itemInFront && itemInFront.canDestroyWithMouseClick)
					{
						DeleteItem(itemInFront, false);
					}
				}

				if (Input.GetKeyDown(KeyCode.Backspace))
				{
					// Copied because DeleteItem removes each item from SelectedItems while the
					// loop runs.
					Item[] duplicatedItemsSelectedItems = new Item[SelectedItems.Count];
					SelectedItems.CopyTo(duplicatedItemsSelectedItems);

					foreach (Item item in duplicatedItemsSelectedItems)
					{
						if (item.canDestroyWithMouseClick)
						{
							DeleteItem(item, false);
						}
					}
				}
			}
		}

		public void CreateNewItemButton(int id)
		{
			// Spawns prefab id at the view centre, snapped to whole units when grid locking is on,
			// with the prefab's own scale. The guid is passed as string.Empty, so CreateNewItem
			// generates one.
			if (id < itemPrefabs.Count && id > -1)
			{
				Vector2 worldPos = mainCamera.ViewportToWorldPoint(itemSpawnPosition);

				if (lockingToGrid)
					worldPos = new Vector2(Mathf.RoundToInt(worldPos.x), Mathf.RoundToInt(worldPos.y));

				Item item = CreateNewItem(string.Empty, id, worldPos, Quaternion.identity, itemPrefabs[id].transform.localScale);

				if (!item) return;

				item.ItemCreatedFromButtonAction?.Invoke();
				ItemCreatedByUserAction.Invoke(item);
			}
			else
			{
				Debug.LogError("[PolyMap] Given item id was out of range.");
			}
		}

		public static Item CreateNewItem(Item.Data itemData, bool ghost = false)
		{
			// Serializes each attached component to JSON, strips fields marked IgnoreWhenSaving,
			// and keys the result by the component's type name. Scale is always Vector3.one in
			// this overload.
			Dictionary<string, string> additionalComponents = new Dictionary<string, string>();
			for (int i = 0; i < itemData.additionalComponents.Count; i++)
			{
				Component comp = itemData.additionalComponents[i];
				List<string> variableNames = new List<string>();

				foreach (var member in comp.GetType().GetFields(BindingFlags.NonPublic
															  | BindingFlags.Public
															  | BindingFlags.Instance
															  | BindingFlags.Static))
				{
					foreach (System.Attribute attribute in Attribute.GetCustomAttributes(member))
					{
						if (attribute is IgnoreWhenSaving)
						{
							variableNames.Add(member.Name);
						}
					}
				}

				string json = JsonUtility.ToJson(comp);
				json = PolyHelper.RemoveVariablesByNameFromJSON(json, variableNames.ToArray());
				json = PolyHelper.CleanUpJSON(json);

				additionalComponents.Add(comp.GetType().ToString(), json);
			}

			return CreateNewItem(itemData.guid, itemData.id, itemData.position, itemData.rotation, Vector3.one, additionalComponents, ghost);
		}

		public static Item CreateNewItem(Item.Data itemData, Dictionary<string, string> additionalComponents = null, bool ghost = false)
		{
			// Forwards component JSON strings unchanged.
			return CreateNewItem(itemData.guid, itemData.id, itemData.position, itemData.rotation, Vector3.one, additionalComponents, ghost);
		}

		public static Item CreateNewItem(Item.Data itemData, List<Component> additionalComponents, bool ghost = false)
		{
			// Unlike the first overload, this one keeps IgnoreWhenSaving fields. Two components of
			// the same type make Dictionary.Add throw.
			Dictionary<string, string> jsonAdditionalComponents = new Dictionary<string, string>();
			foreach (var component in additionalComponents)
			{
				jsonAdditionalComponents.Add(component.GetType().ToString(), JsonUtility.ToJson(component));
			}

			return CreateNewItem(itemData.guid, itemData.id, itemData.position, itemData.rotation, Vector3.one, jsonAdditionalComponents, ghost);
		}

		public static Item CreateNewItem(string guid, int id, Vector3 position, Quaternion rotation, Vector3 size, Dictionary<string, string> additionalComponents = null, bool ghost = false)
		{
			if (id == -1) return null; // marker for no item data.

			// Other negative ids, and ids past the end of the prefab list, are logged and give
			// null.
			if (id < 0 || id >= instance.itemPrefabs.Count)
			{
				Debug.LogWarning($"[PolyMap] Item ID {id} out of range.");
				return null;
			}

			// For allowOnlyOne prefabs, creation is refused when any registered item already has
			// this id. Ghosts are never registered, so they do not count.
			if (instance.itemPrefabs[id].GetComponent<Item>().allowOnlyOne)
			{
				foreach (Item item in Items)
				{
					if (item.data.id == id)
					{
						Debug.LogWarning("[PolyMap] Attempted to create item with 'allowOnlyOne' set to true, and which an instance of already existed. Not creating new item. Exiting method.");
						return null;
					}
				}
			}

			Item newItem = Instantiate(instance.itemPrefabs[id], position, Quaternion.identity, ItemsParent).GetComponent<Item>();

			try
			{
				// The position is reapplied as a local position, with z taken from the prefab
				// rather than from the given position.
				position.z = instance.itemPrefabs[id].transform.localPosition.z;

				newItem.transform.localPosition = position;
				// Rotate receives the quaternion's x, y and z components as angles, while the
				// quaternion itself is stored in data.rotation.
				newItem.transform.Rotate(rotation.x, rotation.y, rotation.z);
				newItem.transform.localScale = size;

				// Ghost items are built and configured but never registered, so they add no cost,
				// no clip check and no ItemCreatedAction.
				if (!ghost)
				{
					Items.Add(newItem);

					CombinedItemCost += PolyHelper.GetCostOfItem(id);

					if (newItem.clipCheck)
					{
						clipChecks.Add(newItem.clipCheck);
					}
				}

				if (guid == "")
				{
					guid = Guid.NewGuid().ToString();
				}

				newItem.data.guid = guid;
				newItem.data.id = id;
				newItem.data.rotation = rotation;

				newItem.SetState(cachedState);

				// Each JSON string overwrites the first matching component on the object, or else
				// one in its children; type names are resolved through Type.GetType. The count is
				// kept in data, where CreateItemsFromString uses it to know how many type and JSON
				// line pairs follow an item line.
				if (additionalComponents != null && additionalComponents.Count > 0)
				{
					foreach (var component in additionalComponents)
					{
						if (newItem.gameObject.GetComponent(Type.GetType(component.Key.Trim())))
						{
							JsonUtility.FromJsonOverwrite(component.Value, newItem.gameObject.GetComponent(Type.GetType(component.Key.Trim())));
						}
						else if (newItem.gameObject.GetComponentInChildren(Type.GetType(component.Key.Trim())))
						{
							JsonUtility.FromJsonOverwrite(component.Value, newItem.gameObject.GetComponentInChildren(Type.GetType(component.Key.Trim())));
						}
						else
						{
							Debug.LogError("[PolyMap] Additional component " + component.Key.Trim() + " not found.");
						}
					}

					newItem.data.additionalComponentCount = additionalComponents.Count;
				}

				if (!ghost)
				{
					ItemCreatedAction?.Invoke(newItem);
				}
			}
			catch (Exception ex)
			{
				// On failure, the object is destroyed and its registration, cost and clip check
				// are undone.
				Debug.LogError($"[PolyMap] Could not create item. Cleaning up remnants of said item. Error: {ex}");

				Destroy(newItem.gameObject);

				if (Items.Remove(newItem))
				{
					CombinedItemCost -= PolyHelper.GetCostOfItem(id);
				}

				if (newItem.clipCheck)
				{
					clipChecks.Remove(newItem.clipCheck);
				}
			}
			
			// Refreshed after every attempt, including ghosts and failures.
			UpdateClipIndicatorMesh();

			return newItem;
		}

		public static Item DuplicateItem(Item item)
		{
			// Copies an item by writing it to the text format and reading it back, then gives it a
			// new guid and shifts it 3 units right and 3 up. Null and allowOnlyOne items give
			// null.
			if (item == null || item.allowOnlyOne)
			{
				return null;
			}

			Item newItem = CreateItemsFromString(GetStringFromItem(item), cachedState)[0];
			newItem.data.guid = Guid.NewGuid().ToString();

			newItem.transform.position += new Vector3(3, 3, 0);

			ItemCreatedByUserAction?.Invoke(newItem);
			item.ItemDuplicatedAction?.Invoke(newItem);
			newItem.ItemCreatedAsDuplicateAction?.Invoke();

			return newItem;
		}

		public static void DeleteItem(Item item, bool noShapeSelectionCheck = false)
		{
			// Unregistered items are ignored. The item is deselected and its callbacks run while
			// it is still registered; then its clip check, cost and registry entry are removed
			// before the object is destroyed. The cost is subtracted only if the total would not
			// go below zero.
			if (item != null && Items.Contains(item))
			{
				if (item.GetComponent<Shape>() && !SelectedItems.Contains(item) && !noShapeSelectionCheck)
				{
					return;
				}

				DeselectItem(item);

				ItemDestroyedAction?.Invoke(item);
				item.ItemAboutToBeDestroyedAction?.Invoke();

				if (item.clipCheck && clipChecks.Contains(item.clipCheck))
				{
					clipChecks.Remove(item.clipCheck);
				}

				int itemCost = PolyHelper.GetCostOfItem(item.data.id);
				if (CombinedItemCost - itemCost >= 0)
				{
					CombinedItemCost -= itemCost;
				}

				Items.Remove(item);
				Destroy(item.gameObject);
			}
		}

		public static Item GetItemWithGUID(string guid)
		{
			// Linear search that returns the first match, or null.
			foreach (Item item in Items)
			{
				if (item.data.guid == guid)
				{
					return item;
				}
			}

			return null;
		}

		public static string GetStringFromItem(Item item)
		{
			// The leading newline makes GetStringFromAllItems leave a blank line before each item
			// block, and CreateItemsFromString relies on that to resynchronise after a bad item.
			return (string.Empty + "\n"
				  + GetStringFromItemData(item.data) // General item data
				  + GetStringFromItemAdditionalData(item.data.additionalComponents)); // PolyMap.Item.Data gives us the additional data but not the data itself
		}

		public static string GetStringFromItemData(Item.Data itemData)
		{
			return (PolyHelper.CleanUpJSON(JsonUtility.ToJson(itemData)));
		}

		public static string GetStringFromItemAdditionalData(List<Component> additionalData)
		{
			// Each component adds two lines, its type name and then its JSON without
			// IgnoreWhenSaving fields. With one component, an item block reads: item JSON, type
			// name, component JSON.
			string result = "";

			if (additionalData != null && additionalData.Count > 0)
			{
				foreach (var component in additionalData)
				{
					result += "\n" + component.GetType();

					List<string> variableNames = new List<string>();

					foreach (var member in component.GetType().GetFields(BindingFlags.NonPublic
														  | BindingFlags.Public
														  | BindingFlags.Instance
														  | BindingFlags.Static))
					{
						foreach (System.Attribute attribute in Attribute.GetCustomAttributes(member))
						{
							if (attribute is IgnoreWhenSaving)
							{
								variableNames.Add(member.Name);
							}
						}
					}

					string json = JsonUtility.ToJson(component);
					json = PolyHelper.RemoveVariablesByNameFromJSON(json, variableNames.ToArray());
					json = PolyHelper.CleanUpJSON(json);

					result += "\n" + json;
				}
			}

			return result;
		}

		public static string GetStringFromAllItems()
		{
			string result = string.Empty;
			foreach (Item item in Items)
			{
				string itemString = null;
				// A failing item is logged and left out, so one bad item does not stop the rest
				// from being saved.
				try
				{
					itemString = GetStringFromItem(item);
				}
				catch (Exception ex)
				{
					Debug.LogError(string.Format("Couldn't convert item to string: {0}", ex));
				}

				if (!string.IsNullOrEmpty(itemString))
				{
					result += "\n" + itemString;
				}
			}

			return result;
		}

		public static List<Item> CreateItemsFromString(string itemsString, State setToState, bool ghost = false)
		{
			// Blank lines and the room and world end markers are skipped, and each JSON line is
			// read as Item.Data. The next additionalComponentCount pairs of lines are taken as a
			// component type name and its JSON. Afterwards all items receive setToState, which can
			// clear the selection.
			List<Item> result = new List<Item>();

			string[] lines = itemsString.Split('\n');

			for (int lineIndex = 0; lineIndex < lines.Length; lineIndex++)
			{
				Item.Data itemData = new Item.Data();
				if (string.IsNullOrWhiteSpace(lines[lineIndex])) continue;
				if (lines[lineIndex] == "---ROOM END---") continue;
				if (lines[lineIndex] == "---WORLD END---") continue;

				try
				{
					itemData = JsonUtility.FromJson<Item.Data>(lines[lineIndex]); // If this is a valid item structure, this will pass. If it's not, we know to move onto the next index
				}
				catch
				{
					Debug.LogWarning("Found non-valid item JSON. Skipping: " + lines[lineIndex]);

					// After unparsable JSON, lines are skipped up to the next blank line, which
					// ends that item's block.
					bool doneSkipping = false;
					while (!doneSkipping && lineIndex < lines.Length - 1)
					{
						lineIndex++;
						if (string.IsNullOrWhiteSpace(lines[lineIndex]))
						{
							doneSkipping = true;
						}
					}

					continue;
				}

				Item newItem = null;

				try
				{
					if (itemData.additionalComponentCount > 0)
					{
						Dictionary<string, string> tempAdditionalComponentsDict = new Dictionary<string, string>();

						for (int i = 0; i < itemData.additionalComponentCount; i++)
						{
							lineIndex++;
							// A nodata line in place of a type name ends the component list early;
							// components read before it are still applied.
							if (lines[lineIndex] != "nodata")
							{
								string key = lines[lineIndex];

								lineIndex++;
								tempAdditionalComponentsDict.Add(key, lines[lineIndex]);
							}
							else
							{
								Debug.LogWarning("[PolyMap] Item told us that it had additional data, but it didn't give any. Let's act like that never happened.");
								break;
							}
						}

						// For example, additionalComponentCount 2 consumes four lines: type, JSON,
						// type, JSON.
						newItem = CreateNewItem(itemData, tempAdditionalComponentsDict, ghost);
					}
					else
					{
						newItem = CreateNewItem(itemData, new List<Component>(), ghost);
					}
				}
				catch (Exception ex)
				{
					Debug.LogError(string.Format("[PolyMap] Couldn't create item from string: {0}", ex));
				}

				// Items that failed or were refused are left out, so the result can be shorter
				// than the number of item lines.
				if (newItem)
				{
					newItem.ItemCreatedFromJSONAction?.Invoke();

					result.Add(newItem);
				}
			}

			SetActiveStateOfAllEditors(setToState);

			return result;
		}

		public static int GetCombinedCostFromString(string itemsString)
		{
			// Sums item costs from a saved string without creating any objects. Only lines
			// starting with '{' are parsed. Component JSON lines also start with '{', but when
			// they have no guid field they parse with an empty guid and are skipped.
			int combinedCosts = 0;
			int itemCount = 0;

			string[] lines = itemsString.Split('\n');

			for (int i = 0; i < lines.Length; i++)
			{
				if (lines[i].Length == 0)
					continue;
				else if (lines[i][0] != '{')
					continue;

				try
				{
					Item.Data itemData = JsonUtility.FromJson<Item.Data>(lines[i]);

					if (string.IsNullOrEmpty(itemData.guid))
					{
						continue;
					}

					int itemCost = PolyHelper.GetCostOfItem(itemData.id);
					itemCount += 1;
					combinedCosts += itemCost;
				}
				catch
				{
					// A parse failure skips to the next blank line, as in CreateItemsFromString.
					bool doneSkipping = false;
					while (!doneSkipping && i < lines.Length - 1)
					{
						i++;
						if (string.IsNullOrWhiteSpace(lines[i]))
						{
							doneSkipping = true;
						}
					}

					continue;
				}
			}

			return combinedCosts;
		}
	}
}
