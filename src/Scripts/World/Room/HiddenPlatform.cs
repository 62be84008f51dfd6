/*
 * Shows or hides a platform by switching its colliders and mesh renderer from the hidden flag. The
 * state is re-applied at start, on enable, on item data changes, on map loads and on entering play
 * mode. When the platform turns solid during play, it checks each cat that reports stuck
 * colliders. If this platform's polygon collider touches the cat's center circle, the cat is
 * either killed or pushed out. In edit mode the polygon collider stays on regardless. Failures are
 * logged instead of thrown.
 */
using System;
using Cat;
using PolyMap;
using UnityEngine;

[DataEditorComponent("EDITOR_DATAEDITOR_HIDDENPLATFORM_TITLE")]
public class HiddenPlatform : MonoBehaviour {
	[DataEditorToggle("EDITOR_DATAEDITOR_HIDDENPLATFORM_HIDDEN_TOGGLE_LABEL")]
	public bool hidden;

	[SerializeField] [IgnoreWhenSaving]
	private PolygonCollider2D polyCollider;

	[SerializeField] [IgnoreWhenSaving]
	private EdgeCollider2D edgeCollider;

	[SerializeField] [IgnoreWhenSaving]
	private PolygonCollider2D lightCollider;

	[SerializeField] [IgnoreWhenSaving]
	private MeshRenderer meshRenderer;

	private void Start() {
		SetHiddenState();
	}

	private void OnEnable() {
		GetComponent<Item>().ItemDataChangedAction += SetHiddenState;
		MapManager.PolyMapLoadedAction             += OnMapLoaded;
		MapManager.PolyMapLoadedToEditorAction     += OnMapLoaded;
		RoomEditor.PlayModeActivatedAction += SetHiddenState;
		SetHiddenState();
	}

	private void OnDisable() {
		GetComponent<Item>().ItemDataChangedAction -= SetHiddenState;
		MapManager.PolyMapLoadedAction             -= OnMapLoaded;
		MapManager.PolyMapLoadedToEditorAction     -= OnMapLoaded;
		RoomEditor.PlayModeActivatedAction -= SetHiddenState;
	}

	private void OnMapLoaded(string _) {
		SetHiddenState();
	}

	private void SetHiddenState() {
		try {
			// Returns if this component has already been destroyed.
			if (!this) {
				return;
			}

			if (polyCollider)
				polyCollider.enabled  = !hidden;

			if (edgeCollider)
				edgeCollider.enabled  = !hidden;

			if (lightCollider)
				lightCollider.enabled = !hidden;

			if (meshRenderer)
				meshRenderer.enabled  = !hidden;

			try {
				// Stuck cats are only checked when the platform is shown, no map is loading and
				// the cached state is Play.
				if (!hidden && !MapManager.LoadingMap && ItemManager.cachedState == PolyMap.State.Play) {
					CatCollision[] allCats = GameObject.FindObjectsOfType<CatCollision>();
					foreach (var cat in allCats) {
						int  collidersInMe = cat.GetStuckCount();
						if (collidersInMe > 0) {
							//The cat was previously stuck, let's unstuck it.
							var   cpm       = cat.GetComponent<Cat.CatPartManager>();
							Vector2 catCenter = cpm.GetCatCenter();
							var   radius    = 0.65f;
							var   layerMask = 1 << LayerMask.NameToLayer("Static Environment");

							//Cast a circle around the cats center
							RaycastHit2D[] catHits = Physics2D.CircleCastAll(catCenter, radius, Vector2.zero, 0, layerMask);

							//Find a hit that matches to our collider
							RaycastHit2D hit = new RaycastHit2D();
							foreach (var catHit in catHits) {
								if (catHit.collider == polyCollider) {
									hit = catHit;
									break;
								}
							}

							if (hit.collider) {
								// A stuck count of exactly 4 kills the cat; any other positive
								// count pushes it out.
								if (collidersInMe == 4) {
									cat.GetComponent<CatHealth>().Die();
								}
								else {
									//Move the cat by the distance
									float  distToGo       = radius - polyCollider.Distance(cpm.Head.GetComponent<Collider2D>()).distance;
									Vector2 directionToMove = hit.point - catCenter;

									cpm.MoveCat(catCenter - (directionToMove.normalized * distToGo));
								}
							}
						}
					}
				}
			}
			catch (Exception e) {
				Debug.LogError(String.Format("Failed to check if any cat got stuck: {0}", e));
			}
			// Overrides the toggle above, so that when hidden in edit mode the polygon collider is
			// still enabled.
			if (RoomEditor.CurrentMode == RoomEditor.EditorMode.Edit && polyCollider) {
				polyCollider.enabled = true;
			}

			if (hidden) {
				// While hidden, the child ScrollTexture's xSpeed is made negative with the same
				// magnitude. When shown, it is left unchanged.
				GetComponentInChildren<ScrollTexture>().xSpeed = -Mathf.Abs(GetComponentInChildren<ScrollTexture>().xSpeed);
			}
		}
		catch (Exception e) {
			Debug.LogError($"[HiddenPlatform] Failed to set hidden state: {e}");
		}
	}
}
