using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the icons used by the data editor and looks them up by name.
/// </summary>
public class DataEditorIcons : MonoBehaviour
{
	/// <summary>
	/// An instance of this class
	/// </summary>
	private static DataEditorIcons instance;

	// THE LIST OF ICONS
	[SerializeField] private List<Icon> icons;

	// ON AWAKE SET THE INSTANCE
	private void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Gets the sprite of an icon by its name.
	/// </summary>
	/// <param name="name">The name of the icon</param>
	/// <returns>The sprite of the icon, or null if none matches</returns>
	public static Sprite GetIconSprite(string name)
	{
		foreach (Icon icon in instance.icons)
		{
			if (icon.name == name)
			{
				return icon.sprite;
			}
		}

		return null;
	}

	/// <summary>
	/// Gets the rotation of an icon by its name.
	/// </summary>
	/// <param name="name">The name of the icon</param>
	/// <returns>The rotation of the icon, or zero if none matches</returns>
	public static Vector3 GetIconRotation(string name)
	{
		foreach (Icon icon in instance.icons)
		{
			if (icon.name == name)
			{
				return icon.rotation;
			}
		}

		return Vector3.zero;
	}

	/// <summary>
	/// A named icon with its sprite and rotation.
	/// </summary>
	[System.Serializable]
	private struct Icon
	{
		public string name;
		public Sprite sprite;
		public Vector3 rotation;
	}
}
