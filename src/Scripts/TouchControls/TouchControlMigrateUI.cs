/*
 * Offers two ways to deal with a touchcontrols.prefs file in persistent storage: replace the
 * layout with defaults, or migrate. Each path creates a temporary touch controls instance only to
 * reach its TouchControlManager, saves positions through it, destroys it and deletes the file,
 * then closes this dialog.
 */
using System.IO;
using UITransitions;
using UnityEngine;

public class TouchControlMigrateUI : MonoBehaviour
{
	[SerializeField]
	private GameObject touchControlsPrefab;

	public void ConfirmButton()
	{
		SwitchToDefaultTouchControls();
		CloseButton();
	}

	public void DenyButton()
	{
		MigrateTouchControls();
		CloseButton();
	}

	private void CloseButton()
	{
		UIAudio.PlayAudio(UIAudio.Effect.NegativeClick);
		GetComponent<UIMovement>().Close();
		// Delayed by one second, while the close transition runs.
		Object.Destroy(base.gameObject, 1f);
	}

	public void SwitchToDefaultTouchControls()
	{
		GameObject gameObject = Object.Instantiate(touchControlsPrefab, base.transform.parent);
		TouchControlManager manager = gameObject.GetComponent<TouchControlManager>();
		manager.ResetTouchControlPositions();
		manager.SaveTouchControlPositions();
		Object.Destroy(gameObject);
		File.Delete(Path.Combine(Application.persistentDataPath, "touchcontrols.prefs"));
	}

	private void MigrateTouchControls()
	{
		string path = Path.Combine(Application.persistentDataPath, "touchcontrols.prefs");
		try
		{
			// Reading or parsing errors end the migration here, leaving the file in place.
			JsonUtility.FromJson<OldPositionHolder>(File.ReadAllText(path));
		}
		catch (System.Exception ex)
		{
			Debug.LogError($"Failed to load touch control positions: {ex}");
			return;
		}
		GameObject gameObject = Object.Instantiate(touchControlsPrefab, base.transform.parent);
		TouchControlManager manager = gameObject.GetComponent<TouchControlManager>();
		manager.SaveTouchControlPositions();
		Object.Destroy(gameObject);
		File.Delete(path);
	}
}
