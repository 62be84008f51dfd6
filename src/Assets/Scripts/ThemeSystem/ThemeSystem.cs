/*
 * Holds the list of themes and recolors the scene from one of them. It applies a random theme from
 * indexes 1 to 4 at Awake, the room's theme whenever room settings load, and the first theme on
 * quit. Applying a theme records it as CurrentTheme, colors items by which id list holds their
 * data id, updates the camera background, fog, gradient, post-processing profile and particles,
 * rebuilds each Shape, and fires themeAppliedAction. The static methods reach serialized data
 * through the instance set in Awake. Newly created items are themed as they appear.
 */
using System;
using System.Collections.Generic;
using PostProcessingBehaviour = UnityEngine.PostProcessing.PostProcessingBehaviour;
using UnityEngine;
using PolyMap;

public class ThemeSystem : MonoBehaviour {
	private static ThemeSystem instance;
	private static Camera mainCamera;
	public static Action themeAppliedAction;
	
	/// <summary>
	/// Indexed by theme id. ApplyTheme rejects indexes outside 0 to Count - 1.
	/// </summary>
	[SerializeField] private List<Theme> themes;
	/// <summary>
	/// Data ids for each color tier. An id is checked against primary, then secondary, then
	/// tertiary, and the first match wins.
	/// </summary>
	[SerializeField] private List<int> primaryColorIds;
	[SerializeField] private List<int> secondaryColorIds;
	[SerializeField] private List<int> tertiaryColorIds;
	/// <summary>
	/// Data ids whose first and second children may hold a main and a secondary LineRenderer.
	/// </summary>
	[SerializeField] private List<int> lineIds;
	/// <summary>
	/// Indexed by the theme's mainShapeRepeatableObjectId, which is applied only to items with data
	/// id 2.
	/// </summary>
	[SerializeField] private List<GameObject> mainShapeRepeatableObjects;
	
	[SerializeField] private SpriteRenderer backgroundFog1;
	[SerializeField] private SpriteRenderer backgroundFog2;
	[SerializeField] private GameObject backgroundGradient;
	
	/// <summary>
	/// A struct copy of the applied list entry, set only by ApplyTheme.
	/// </summary>
	[SerializeField] public static Theme CurrentTheme { get; private set; }

	public static Theme GetTheme(int i) {
		// Throws for an out-of-range index, unlike ApplyTheme.
		return instance.themes[i];
	}
	
	private void Awake () {
		instance = this;
		mainCamera = Camera.main;
		// Random.Range with int bounds excludes the maximum, so this picks index 1, 2, 3 or 4 and
		// never 0.
		ApplyTheme(new[]{1,2,3,4}[UnityEngine.Random.Range(0,new[]{1,2,3,4}.Length)]);

		ItemManager.ItemCreatedAction += ApplyCurrentThemeToItem;
        
        // Runs after the first theme is applied and turns off antialiasing, depth of field and
        // motion blur on every theme's profile asset.
        SetMobileThemes();
	}

	private void OnEnable () {
		RSSystem.RoomSettings.RoomSettingsLoadedAction += ApplyCurrentRoomTheme;
	}

	private void OnDisable () {
		RSSystem.RoomSettings.RoomSettingsLoadedAction -= ApplyCurrentRoomTheme;
	}

	private void OnApplicationQuit () {
		ApplyTheme(0);
	}
	
	private void ApplyCurrentRoomTheme () {
		ApplyTheme(RSSystem.RoomSettings.CurrentRoomSettings.themeID);
	}

	public static void ApplyTheme (int indexOfTheme) {
		if (!instance) {
			return;
		}

		if (indexOfTheme < 0 || indexOfTheme > instance.themes.Count - 1) {
			Debug.LogError("[ThemeSystem] Index of theme is not in range. Not applying theme.");
			return;
		}
		
		var themeToApply = instance.themes[indexOfTheme];
		CurrentTheme = themeToApply;
		
		foreach (var i in ItemManager.Items) {
			ApplyCurrentThemeToItem(i);
		}
		
		mainCamera.backgroundColor = themeToApply.backgroundColor;
		instance.backgroundFog1.color = themeToApply.fogColor1;
		instance.backgroundFog2.color = themeToApply.fogColor2;
		instance.backgroundGradient.GetComponent<SpriteRenderer>().color = themeToApply.gradientColor;
		
		// Comparing before the assignment below detects a change in spin state, and only a change
		// resets the camera rotation.
		if (instance.backgroundGradient.GetComponent<Spinner>().enabled != !themeToApply.disableGradientSpin) {
			mainCamera.transform.rotation = Quaternion.identity;
		}
		
		instance.backgroundGradient.GetComponent<Spinner>().enabled = !themeToApply.disableGradientSpin;
		mainCamera.GetComponent<PostProcessingBehaviour>().profile = themeToApply.profile;
		
		//Destroy current background particles
		var currentBackgroundParticles = GameObject.Find("Background Particles");
		if (currentBackgroundParticles) {
			Destroy(currentBackgroundParticles);
		}

		//Create new background particles
		if (themeToApply.backgroundParticles) {
			var newParticles = Instantiate(themeToApply.backgroundParticles, mainCamera.transform.position, Quaternion.identity, mainCamera.transform);
			// The next ApplyTheme finds the old particles by this name and destroys them.
			newParticles.name = "Background Particles";
		}
		
		//Reload each shape
		foreach (var i in ItemManager.Items) {
			// Null entries are skipped here, while the color loop above relies on
			// ApplyCurrentThemeToItem's own null check.
			if (!i) {
				continue;
			}

			i.GetComponent<Shape>()?.UpdateShape(true);
		}

		themeAppliedAction?.Invoke();
	}
	
	public static void ApplyCurrentThemeToItem (Item item) {
		if (!item) {
			return;
		}
		
		// Data id 2 also gets the theme's repeat object, distance and spawn chance before it is
		// colored.
		if (item.data.id == 2) {
			item.GetComponent<Shape>().RepeatObject = instance.mainShapeRepeatableObjects[CurrentTheme.mainShapeRepeatableObjectId];
			item.GetComponent<Shape>().RepeatDistance = CurrentTheme.mainShapeRepeatableObjectRepeateDistance;
			item.GetComponent<Shape>().RepeatObjectSpawnChance = CurrentTheme.mainShapeRepeatableObjectSpawnChance;
		}
		
		//Color
		if (instance.primaryColorIds.Contains(item.data.id)) {
			ApplyThemeToItem(item, 1, CurrentTheme);
			return;
		}

		if (instance.secondaryColorIds.Contains(item.data.id)) {
			ApplyThemeToItem(item, 2, CurrentTheme);
			return;
		}

		// Items in none of the three lists keep their colors.
		if (instance.tertiaryColorIds.Contains(item.data.id)) {
			ApplyThemeToItem(item, 3, CurrentTheme);
		}
	}
	
	/// <summary>
	/// Applies theme to item.
	/// </summary>
	/// <param name="item"></param>
	/// <param name="idOfColorToApply">Which color to apply on items with different primary, secondary and tertiary ids.</param>
	/// <param name="themeToApply"></param>
	public static void ApplyThemeToItem (Item item, int idOfColorToApply, Theme themeToApply) {
		// An unknown tier id logs an error and leaves this as the default Color (0, 0, 0, 0),
		// which is still applied below.
		var colorToApply = new Color();
		
		switch (idOfColorToApply) {
			case 1:
				colorToApply = themeToApply.primaryColor;
				break;
			case 2:
				colorToApply = themeToApply.secondaryColor;
				break;
			case 3:
				colorToApply = themeToApply.tertiaryColor;
				break;
			default:
				Debug.LogError("[ThemeSystem] No suitable color id given.");
				break;
		}
		
		if (item.GetComponent<SpriteRenderer>()) {
			item.GetComponent<SpriteRenderer>().color = colorToApply;
		}
		
		// GetComponentInChildren checks the item itself first. When the item has its own
		// SpriteRenderer this sets that one again; otherwise it reaches the first child that has
		// one.
		if (item.GetComponentInChildren<SpriteRenderer>()) {
			item.GetComponentInChildren<SpriteRenderer>().color = colorToApply;
		}
		
		// Only the first ParticleSystem found gets the start color.
		if (item.GetComponentInChildren<ParticleSystem>()) {
			var itemChildParticleMain = item.GetComponentInChildren<ParticleSystem>().main;
			itemChildParticleMain.startColor = colorToApply;
		}
		
		//Mesh
		if (item.GetComponent<MeshRenderer>()) {
			// sharedMaterial edits the material asset, so every renderer using the same material
			// takes this color.
			item.GetComponent<MeshRenderer>().sharedMaterial.color = colorToApply;
			
			// Only primary-tier meshes get the theme's texture and tiling.
			if (idOfColorToApply == 1) {
				item.GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", themeToApply.primaryTexture);
				item.GetComponent<MeshRenderer>().sharedMaterial.SetTextureScale("_MainTex", themeToApply.primaryTextureTiling);
			}
		}

		//Line
		if (item.GetComponent<LineRenderer>()) {
			item.GetComponent<LineRenderer>().sharedMaterial.color = colorToApply;
		}

		if (instance.lineIds.Contains(item.data.id)) {
			// Child 0 holds the main line and child 1 the secondary line. An item with too few
			// children stops at the missing one.
			if (item.transform.childCount < 1) {
				return;
			}
			
			var mainLine = item.transform.GetChild(0).GetComponent<LineRenderer>();
			
			if (mainLine) {
				// A theme without a line hides the line rather than leaving the previous theme's
				// line visible.
				if (!themeToApply.useLine) {
					mainLine.enabled = false;
				}
				else {
					mainLine.enabled = true;
					mainLine.sharedMaterial.mainTexture = themeToApply.lineTexture;
					mainLine.sharedMaterial.mainTextureScale = themeToApply.lineTiling;
					mainLine.sharedMaterial.mainTextureOffset = themeToApply.lineOffset;
					mainLine.sharedMaterial.color = themeToApply.lineColor;
					mainLine.widthMultiplier = themeToApply.lineWidth;
					mainLine.sortingOrder = themeToApply.lineOrderInLayer;
				}
			}

			if (item.transform.childCount < 2) {
				return;
			}
			
			var secondaryLine = item.transform.GetChild(1).GetComponent<LineRenderer>();
			
			if (secondaryLine) {
				if (!themeToApply.useSecondaryLine) {
					secondaryLine.enabled = false;
					return;
				}
					
				secondaryLine.enabled = true;
				secondaryLine.sharedMaterial.mainTexture = themeToApply.secondaryLineTexture;
				secondaryLine.sharedMaterial.mainTextureScale = themeToApply.secondaryLineTiling;
				secondaryLine.sharedMaterial.mainTextureOffset = themeToApply.secondaryLineOffset;
				secondaryLine.sharedMaterial.color = themeToApply.secondaryLineColor;
				secondaryLine.widthMultiplier = themeToApply.secondaryLineWidth;
				secondaryLine.sortingOrder = themeToApply.secondaryLineOrderInLayer;
			}
		}
	}

    private void SetMobileThemes()
    {
        foreach (var theme in themes)
        {
            if (theme.profile)
            {
                theme.profile.antialiasing.enabled = false;
                theme.profile.depthOfField.enabled = false;
                theme.profile.motionBlur.enabled = false;
            }
        }
    }

	/// <summary>
	/// Serializable so that theme values can be edited in the inspector list.
	/// </summary>
	[Serializable]
	public struct Theme {
		public string name;
		
		// Post processing
		public global::UnityEngine.PostProcessing.PostProcessingProfile profile;

		// Color
		public Color primaryColor;
		public Color secondaryColor;
		public Color tertiaryColor;
		public Texture primaryTexture;
		public Vector2 primaryTextureTiling;
		
		// Line
		public bool useLine;
		public Texture lineTexture;
		public Vector2 lineTiling;
		public Vector2 lineOffset;
		public Color lineColor;
		public float lineWidth;
		public int lineOrderInLayer;
		
		// Secondary line
		public bool useSecondaryLine;
		public Texture secondaryLineTexture;
		public Vector2 secondaryLineTiling;
		public Vector2 secondaryLineOffset;
		public Color secondaryLineColor;
		public float secondaryLineWidth;
		public int secondaryLineOrderInLayer;
		
		// Main shape variation
		public int mainShapeRepeatableObjectId;
		public float mainShapeRepeatableObjectRepeateDistance;
		public float mainShapeRepeatableObjectSpawnChance;
		
		// Background
		public Color backgroundColor;
		public Color fogColor1;
		public Color fogColor2;
		public Color gradientColor;
		public bool disableGradientSpin;
		public GameObject backgroundParticles;
	}
}
