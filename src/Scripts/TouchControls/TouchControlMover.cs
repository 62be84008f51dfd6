/*
 * Lets the player drag an on-screen touch control and records its layout. OnPointerDown starts a
 * drag; while any touch is down, Update centres the control under the first touch, clamped to the
 * screen, and every frame it copies pivot and position into data.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TouchControlMover : MonoBehaviour, IPointerDownHandler, IEventSystemHandler
{
	[System.Serializable]
	public struct Data
	{
		public Vector2 pivot;

		public Vector2 position;

		public float size;
	}

	[SerializeField]
	private Canvas parentCanvas;

	[SerializeField]
	private RectTransform rectTransform;

	private bool moving;

	public Data data;

	private void Update()
	{
		if (Input.touchCount == 0)
		{
			moving = false;
		}
		if (moving)
		{
			Vector3 offset = Vector3.zero;
			// Offsets by half the size so the touch lands at the control's centre, assuming pivot
			// components of 0 or 1.
			offset.x += ((rectTransform.pivot.x == 0f) ? (-rectTransform.sizeDelta.x / 2f) : (rectTransform.sizeDelta.x / 2f));
			offset.y += ((rectTransform.pivot.y == 0f) ? (-rectTransform.sizeDelta.y / 2f) : (rectTransform.sizeDelta.y / 2f));
			Vector3 targetPosition = Input.GetTouch(0).position + (Vector2)(offset * parentCanvas.scaleFactor);
			// Pivot-1 controls are anchored at the right or top edge, so their positions are
			// negative. Width 1920, size 200, scale 1, touch x 1800: 1800+100-1920 = -20.
			targetPosition.Set((rectTransform.pivot.x == 1f) ? (targetPosition.x - (float)Screen.width) : targetPosition.x, (rectTransform.pivot.y == 1f) ? (targetPosition.y - (float)Screen.height) : targetPosition.y, 0f);
			// Clamps pivot-0 controls to [0, screen - size] and pivot-1 controls to [-screen +
			// size, 0].
			targetPosition.Set(Mathf.Clamp(targetPosition.x, (rectTransform.pivot.x == 0f) ? 0f : ((float)(-Screen.width) + rectTransform.sizeDelta.x), (rectTransform.pivot.x == 0f) ? ((float)Screen.width - rectTransform.sizeDelta.x) : 0f), Mathf.Clamp(targetPosition.y, (rectTransform.pivot.y == 0f) ? 0f : ((float)(-Screen.height) + rectTransform.sizeDelta.x), (rectTransform.pivot.y == 0f) ? ((float)Screen.height - rectTransform.sizeDelta.y) : 0f), 0f);
			// Converts screen pixels back to canvas units.
			targetPosition /= parentCanvas.scaleFactor;
			rectTransform.anchoredPosition = targetPosition;
		}
		data.pivot = rectTransform.pivot;
		// Runs every frame, even when not moving, treating the anchored position as a screen
		// point.
		data.position = Camera.main.ScreenToViewportPoint(rectTransform.anchoredPosition);
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		moving = true;
	}
}
