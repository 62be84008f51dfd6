/*
 * Holds a music step for a prophecy list that stores only a chosen track. Its up, down and delete
 * buttons pass its index in the Prophet's prophecies list to the Prophet.
 */
using PolyMap;

namespace ProphecySystem
{
	[DataEditorComponent("EDITOR_DATAEDITOR_PROPHECYSYSTEM_MUSICPROPHECY_TITLE")]
	[DataEditorComponentControlButtons(new string[] { "MoveProphecyUp", "MoveProphecyDown", "DeleteProphecy" }, new string[] { "ARROW_UP", "ARROW_DOWN", "REMOVE" })]
	public class MusicProphecy : UnityEngine.MonoBehaviour
	{
		// musicID is the dropdown position: 0 means no music, and 1 to 14 pick the titles in the
		// order listed.
		[DataEditorDropdown("GENERIC_MUSIC", new string[]
		{
			"EDITOR_ROOMSETTINGS_MUSIC_DROPDOWN_NOMUSIC",
			"Alone in a Hall",
			"Casual Physics",
			"Company",
			"Just Add Circles",
			"Less Cropping Required",
			"Lighter Atmosphere",
			"Machines Can Hope",
			"Neon Lines",
			"Not Enough Shampoo",
			"Not Fast Enough",
			"Platforming Cats",
			"Raycats",
			"There is no Alteration",
			"Wind"
		})]
		public int musicID;

		// The index comes from IndexOf on the Prophet's list, so this component must already be in
		// that list.
		public void MoveProphecyUp()
		{
			base.GetComponent<Prophet>().MoveProphecyInList(base.GetComponent<Prophet>().prophecies.IndexOf(this), -1);
		}

		public void MoveProphecyDown()
		{
			base.GetComponent<Prophet>().MoveProphecyInList(base.GetComponent<Prophet>().prophecies.IndexOf(this), 1);
		}

		public void DeleteProphecy()
		{
			base.GetComponent<Prophet>().DeleteProphecyFromList(base.GetComponent<Prophet>().prophecies.IndexOf(this), true);
		}
	}
}
