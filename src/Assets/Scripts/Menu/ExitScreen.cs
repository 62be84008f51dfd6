using UnityEngine;

/// <summary>
/// An intermediate object for exiting the game while playing a sound.
/// </summary>
public class ExitScreen : MonoBehaviour
{
	/// <summary>
	/// Used to invoke the actual QuitGame method.
	/// </summary>
	public void InvokeDelayedQuitGame()
	{
		Invoke("QuitGame", 1.2f);
	}

	/// <summary>
	/// Builds an application quit if not running in editor.
	/// </summary>
	private void QuitGame()
	{
		if (Application.isEditor == false)
		{
			Application.Quit();
		}
	}
}
