using UnityEngine;

/// <summary>
/// Controls the behavior of the static point transform component of ViewportHint.
/// </summary>
public class ViewportHintStaticPoint : MonoBehaviour
{
    private void Start()
    {
        RoomEditor.PlayModeActivatedAction += Hide;

        //If we're spawning in game mode, get rid of us.
        if(RoomEditor.CurrentMode == RoomEditor.EditorMode.Play)
        {
            Hide();
        }
    }

    private void OnDestroy()
    {
        RoomEditor.PlayModeActivatedAction -= Hide;
    }

    private void Show()
    {
        //Turn on our collider
        GetComponent<Collider2D>().enabled = true;
        //Turn on the visual marker and connection to the viewport hint sprite.
        transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().enabled = true;
        transform.GetChild(0).GetChild(1).GetComponent<SpriteRenderer>().enabled = true;
    }

    public void Hide()
    {
        //Turn off our collider
        GetComponent<Collider2D>().enabled = false;
        //Turn off the visual marker and connection to the viewport hint sprite.
        transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().enabled = false;
        transform.GetChild(0).GetChild(1).GetComponent<SpriteRenderer>().enabled = false;
    }

    private void Update()
    {
        //Move the transform to "scale" to the zoom level.
        transform.localScale = Vector3.one * (Camera.main.orthographicSize * 0.05f);

        if (PolyMap.PolyHelper.gameObjectsInFrontOfPointer.Contains(gameObject) && Input.GetMouseButtonDown(0))
        {
            SetMoving(true);
        }

        if (moving)
        {
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand))
            {
                transform.position = PolyMap.PolyHelper.roundedPointerPositionInWorldSpace;
            }
            else
            {
                //Move towards the mouse.
                Vector3 transformPosition = PolyMap.PolyHelper.pointerPositionInWorldSpace;
                transform.position = transformPosition;
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            SetMoving(false);
        }
    }

    private void OnDisable()
    {
        SetMoving(false);
    }

    private bool moving = false;

    internal void SetMoving(bool setTo)
    {
        moving = setTo;
        PolyMap.ItemManager.allowItemMovement = !setTo;
    }
}
