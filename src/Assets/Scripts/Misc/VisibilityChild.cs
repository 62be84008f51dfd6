/*
 * Passes this child's renderer visibility callbacks up to its parent by SendMessage, only in Edit
 * mode and only when a parent exists; a parent without the handler raises no error.
 */
using UnityEngine;

public class VisibilityChild : MonoBehaviour
{
    public void OnBecameVisible()
    {
        if (transform.parent && RoomEditor.CurrentMode == RoomEditor.EditorMode.Edit)
        {
            transform.parent.gameObject.SendMessage("OnBecameVisible", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void OnBecameInvisible()
    {
        if (transform.parent && RoomEditor.CurrentMode == RoomEditor.EditorMode.Edit)
        {
            transform.parent.gameObject.SendMessage("OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
        }
    }
}
