using UnityEngine;

public class VisibilityChild : MonoBehaviour
{
    public void OnBecameVisible()
    {
        if (transform.parent && RoomEditor.CurrentMode == RoomEditor.Mode.Editing)
        {
            transform.parent.gameObject.SendMessage("OnBecameVisible", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void OnBecameInvisible()
    {
        if (transform.parent && RoomEditor.CurrentMode == RoomEditor.Mode.Editing)
        {
            transform.parent.gameObject.SendMessage("OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
        }
    }
}
