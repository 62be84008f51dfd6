/*
 * Returns true only when an EventSystem exists and its selected object has an InputField.
 * Otherwise it returns false.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Globals
{
	public static bool IsAnyTextFieldSelected()
	{
		if (!EventSystem.current || !EventSystem.current.currentSelectedGameObject) return false;

		return EventSystem.current.currentSelectedGameObject.GetComponent<InputField>() != null;
	}
}
