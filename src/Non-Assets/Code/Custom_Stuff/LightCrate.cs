/*
 * A crate that breaks when a CatLight touches its trigger. It spawns the explosion prefab, the
 * beam prefab, or both, when each is toggled on and assigned. It then reports its three toggles
 * through CrateDestroyedAction and deactivates. With hurtPlayer on, colliding with a cat part
 * damages that cat's CatHealth.
 */
using System;
using UnityEngine;

[DataEditorComponent("EDITOR_DATAEDITOR_LIGHTCRATE_TITLE")]
public class LightCrate : MonoBehaviour
{
	[DataEditorToggle("EDITOR_DATAEDITOR_LIGHTCRATE_EXPLODE_TOGGLE_LABEL")]
	public bool explode;

	[DataEditorToggle("EDITOR_DATAEDITOR_LIGHTCRATE_BEAMS_TOGGLE_LABEL")]
	public bool beams;

	[DataEditorToggle("EDITOR_DATAEDITOR_LIGHTCRATE_HURTPLAYER_TOGGLE_LABEL")]
	public bool hurtPlayer;

	[PolyMap.IgnoreWhenSaving][SerializeField]
	private GameObject explosionPrefab;
	[PolyMap.IgnoreWhenSaving][SerializeField]
	private GameObject beamsPrefab;

	public static Action<bool, bool, bool> CrateDestroyedAction;

	private void OnTriggerEnter2D(Collider2D c)
	{
		// GetComponentInParent also matches colliders on child objects of the light.
		if(c.GetComponentInParent<Cat.CatLight>())
		{
			Break();
		}
	}

	private void OnCollisionEnter2D(Collision2D collision)
	{
		if(hurtPlayer && collision.gameObject.GetComponent<Cat.CatPart>())
		{
			collision.gameObject.GetComponentInParent<Cat.CatHealth>().TakeDamage();
		}
	}

	public void Break()
	{
		if(explode && explosionPrefab)
		{
			Instantiate(explosionPrefab, transform.position, Quaternion.identity);
		}
		if(beams && beamsPrefab)
		{
			Instantiate(beamsPrefab, transform.position, Quaternion.identity);
		}

		// Reports the toggles, not what was spawned, so it fires the same way even when a toggled
		// prefab is missing.
		CrateDestroyedAction?.Invoke(explode, beams, hurtPlayer);
		gameObject.SetActive(false);
	}
}
