/*
 * Removes these particles when edit mode starts; OnDestroy drops the event subscription.
 */
using UnityEngine;

public class BackgroundParticles : MonoBehaviour
{
	void Start()
    {
        RoomEditor.EditModeActivatedAction += Destroy;
    }

	private void OnDestroy()
    {
        RoomEditor.EditModeActivatedAction -= Destroy;
    }

    private void Destroy()
    {
		Destroy(gameObject);
    }
}
