/*
 * Pans and zooms the orthographic main camera in the level editor from mouse, arrow keys or touch.
 * Each Update builds a movement vector from one input branch, applies scroll-wheel zoom, then
 * moves this transform by that vector. Two-finger touch can pan and pinch-zoom in the same frame.
 * The static HasTouchMoved and HasZoomed flags turn true on the first two-finger frame and stay
 * set until every finger lifts, so other scripts can read them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using Rewired;
using Cat;
using PolyMap;

public class EditorCamera : MonoBehaviour
{
	private float movementSpeed = 1.2f;
	private float startSize = 12f;

	public static bool allowMovement = true;

	private Camera mainCamera;
	private Vector3 mousePositionLastFrame;

	private static bool hasTouchMoved = false;
	public static bool HasTouchMoved
	{ 
		get => hasTouchMoved; 
	}

	private static bool hasZoomed = false;
	public static bool HasZoomed
	{
		get => hasZoomed;
	}

	private static float startingDistanceBetweenTouches = 0f;
	private float previousDistanceBetweenTouches = 0f;

    private void OnEnable()
    {
		mainCamera = Camera.main;
		mainCamera.orthographicSize = startSize;
    }

    void Update()
	{			
		// Any of these conditions skips the whole frame, so mousePositionLastFrame also keeps its
		// older value.
		if (!allowMovement || !ItemManager.AllowEditing || Globals.IsAnyTextFieldSelected() || PolyHelper.IsMouseOutsideWindow())
			return;

		Vector3 movementInput = new Vector3();
		
		if (!PolyHelper.UsingTouchControls)
		{
			if (Input.GetMouseButton(2) || (Input.GetMouseButton(0) && 
				(Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))))
			{
				movementInput = (mousePositionLastFrame - Input.mousePosition);
				movementInput.z = 0;
				// The drag delta scales with zoom: at size 12, one pixel becomes 0.024 units, then
				// 0.0288 after movementSpeed.
				movementInput *= mainCamera.orthographicSize / 500f;
			}
			else
			{
				if (Input.GetKey(KeyCode.LeftArrow))
				{
					movementInput.x--;
				}
				if (Input.GetKey(KeyCode.RightArrow))
				{
					movementInput.x++;
				}
				if (Input.GetKey(KeyCode.UpArrow))
				{
					movementInput.y++;
				}
				if (Input.GetKey(KeyCode.DownArrow))
				{
					movementInput.y--;
				}
			}
		}
		else 
		{
			if (Input.touchCount > 1)
			{
				ItemManager.DeselectAllItems();

			}
			
			if (Input.touchCount == 2)
			{
				float startingRatioW = (float)Screen.width / (float)Screen.height;
				float startingRatioH = (float)Screen.height / (float)Screen.width;

				// The first frame of a two-finger gesture seeds both distances, so the pinch zoom
				// below starts from zero change.
				if (!hasTouchMoved)
				{
					var currentDistance = Vector3.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
					startingDistanceBetweenTouches = currentDistance;
					previousDistanceBetweenTouches = currentDistance;
					hasZoomed = true;
				}

				hasTouchMoved = true;

				Vector2 t1 = Input.GetTouch(0).deltaPosition;
				Vector2 t2 = Input.GetTouch(1).deltaPosition;

				Vector2 avgDeltaPosition = (t1 + t2) / 2f;

				Vector3 screenCenter = new Vector3(Screen.width / 2, Screen.height / 2, 0f);
				// Projecting the screen centre, and the centre shifted by the averaged finger
				// delta, turns a pixel delta into a world delta. Subtracting it moves the camera
				// opposite to the fingers, so the content follows them.
				Vector3 touchInScreenCoords = screenCenter + new Vector3(avgDeltaPosition.x, avgDeltaPosition.y, 0);

				Vector3 touchInWorldCoords = mainCamera.ScreenToWorldPoint(screenCenter);
				Vector3 touchWithDeltaInWorldCoords = mainCamera.ScreenToWorldPoint(touchInScreenCoords);
				Vector3 delta = touchWithDeltaInWorldCoords - touchInWorldCoords;

				movementInput -= delta;
				movementInput.z = 0;
				
				// Pinching in grows the size, which zooms out; fingers moving 50 pixels apart
				// shrink it by 2. The size stays within 5 to 80.
				mainCamera.orthographicSize = Mathf.Clamp(mainCamera.orthographicSize 
					+ (previousDistanceBetweenTouches - Vector3.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position)) / 25f
				, 5f, 80f);
				previousDistanceBetweenTouches = Vector3.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
			}

			// Lifting every finger ends the gesture, so the next two-finger touch is seeded
			// afresh.
			if (Input.touchCount == 0)
			{
				hasTouchMoved = false;
				hasZoomed = false;
				startingDistanceBetweenTouches = 0f;
			}
		}
		
		mousePositionLastFrame = Input.mousePosition;
		
		// Scroll zoom is skipped while the pointer is over UI; each scroll step changes the size
		// by 2.2.
		if (!EventSystem.current.IsPointerOverGameObject())
			mainCamera.orthographicSize = Mathf.Clamp(mainCamera.orthographicSize - Input.mouseScrollDelta.y * 2.2f, 5f, 80f);
		
		// Touch deltas are already in world units, so only mouse and key input is multiplied by
		// movementSpeed; arrow keys move a fixed 1.2 units per frame.
		transform.position += movementInput * (PolyHelper.UsingTouchControls ? 1 : movementSpeed);
	}
}
