/*
 * Sets a cat part's local rotation, scale, sprite and colour from a per-character table. A part
 * under an NPC, detected by an NPCPathfinder on its grandparent, takes the character matching that
 * NPC's colour once. Any other part follows the CharacterSwitcher on the root, applying its
 * current character on enable and on every later switch.
 */
using UnityEngine;
using Cat;

public class CatFeature : MonoBehaviour
{
	private SpriteRenderer spriteRenderer;
	
	[System.Serializable]
	private struct FeatureSetting
    {
		public Vector3 rotation;
		public Vector3 scale;
		public Sprite sprite;
		public Color color;
	}

	/// <summary>
	/// Indexed by the Characters enum's integer value, so it needs an entry for every character
	/// that can be passed in.
	/// </summary>
	[SerializeField] private FeatureSetting[] featureSettings = new FeatureSetting[4];

    private void Awake()
    {
        // Without a SpriteRenderer this field stays null, and SwitchFeatures changes only the
        // transform.
        if (GetComponent<SpriteRenderer>())
			spriteRenderer = GetComponent<SpriteRenderer>();
    }

    private void OnEnable()
    {
        if (transform.parent.parent.GetComponent<NPCPathfinder>())
		{
			switch (transform.parent.parent.GetComponent<NPCPathfinder>().npcColor)
			{
				case NPCPathfinder.NPCColor.Red:
					SwitchFeatures(Characters.Default, Characters.Red);
					break;
				case NPCPathfinder.NPCColor.Green:
					SwitchFeatures(Characters.Default, Characters.Green);
					break;
				case NPCPathfinder.NPCColor.Blue:
					SwitchFeatures(Characters.Default, Characters.Blue);
					break;
				case NPCPathfinder.NPCColor.Purple:
					SwitchFeatures(Characters.Default, Characters.Purple);
					break;
			}

			// NPC parts return here without subscribing, so they never react to character
			// switches.
			return;
		}

		CharacterSwitcher characterSwitcher = transform.root.GetComponent<CharacterSwitcher>();
		if (characterSwitcher)
			characterSwitcher.CharacterSwitchedAction += SwitchFeatures;

		SwitchFeatures(Characters.Default, transform.root.GetComponent<CharacterSwitcher>().currentCharacter);
    }

    private void OnDisable()
    {
        CharacterSwitcher characterSwitcher = transform.root.GetComponent<CharacterSwitcher>();
		
		if (characterSwitcher)
			characterSwitcher.CharacterSwitchedAction -= SwitchFeatures;
    }

    private void SwitchFeatures(Characters previousCharacter, Characters currentCharacter)
    {
        FeatureSetting setting = featureSettings[(int)currentCharacter];

		transform.localEulerAngles = setting.rotation;
		transform.localScale = setting.scale;

		// A part named "Cat Part Sprite" keeps its sprite and colour and only gets the rotation
		// and scale.
		if (setting.sprite != null && spriteRenderer && gameObject.name != "Cat Part Sprite")
        {
			spriteRenderer.sprite = setting.sprite;

			// default(Color) is transparent black, so an entry left at that value keeps the
			// renderer's current colour.
			if (setting.color != default(Color))
				spriteRenderer.color = setting.color;
		}
	}
}
