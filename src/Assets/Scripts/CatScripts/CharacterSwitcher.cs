/*
 * Switches a player cat between a white default look and three colored variants, and tracks which
 * colored variants the current room allows. Room loads and death switch the cat back to Default
 * and rebuild the allowed list from the room settings. Entering play mode from the room editor
 * rebuilds the list only. Each switch copies one configuration's prefabs and color into the part
 * manager and the control component, reapplies the configuration for the current state,
 * regenerates the features, and then raises an instance event and a static event with the old and
 * new character. When an NPCPathfinder is present, no events are subscribed and every switching or
 * list method returns at once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Cat
{
    public class CharacterSwitcher : MonoBehaviour
    {
        private CatPartManager catPartManager;
        private CatControls catControls;
        private CatHealth catHealth;
        /// <summary>
        /// Set in Awake through Unity's implicit bool conversion, so it is true only when an
        /// NPCPathfinder component exists on this object and has not been destroyed.
        /// </summary>
        private bool isNPC;

        public Characters currentCharacter { get; private set; }
        /// <summary>
        /// Both events receive (from, to). The static one fires for every switcher instance, so a
        /// listener on it hears switches from all cats.
        /// </summary>
        public System.Action<Characters, Characters> CharacterSwitchedAction;
        public static System.Action<Characters, Characters> StaticCharacterSwitchedAction;
        /// <summary>
        /// Holds integers that are compared against (int)Characters values. It stays empty until
        /// UpdateAllowedCharacters runs, so until then only Default can be switched to.
        /// </summary>
        List<int> allowedCharacters = new List<int>();

        /// <summary>
        /// These initializers only supply defaults for the inspector; serialized values on the
        /// component take their place.
        /// </summary>
        [SerializeField]
        private CharacterConfiguration defaultCharacterConfiguration = new CharacterConfiguration { color = Color.white };
        [SerializeField]
        private CharacterConfiguration redCharacterConfiguration = new CharacterConfiguration { color = new Color(0.922f, 0.060707822f, 0f) };
        [SerializeField]
        private CharacterConfiguration greenCharacterConfiguration = new CharacterConfiguration { color = new Color(0.3988441f, 0.81960785f, 0.32046664f) };
        [SerializeField]
        private CharacterConfiguration blueCharacterConfiguration = new CharacterConfiguration { color = new Color(0.15511504f, 0.3268496f, 0.626f) };




        private void Awake()
        {
            catPartManager = GetComponent<CatPartManager>();
            catControls = GetComponent<CatControls>();
            catHealth = GetComponent<CatHealth>();
            isNPC = GetComponent<NPCPathfinder>();
        }

        void Start()
        {
            // Removing the handlers before adding them again leaves each handler attached exactly
            // once. Removing a handler that is not attached does nothing, but adding one twice
            // would make it run twice per event.
            OnDisable();
            OnEnable();
        }

        private void Update()
        {
            // While a prophecy blocks control in a room whose abilityID is 3, the cat is pulled
            // back to Default. The inequality check and the non-forced switch mean this happens on
            // the first such frame only, not on every frame.
            if (ProphecySystem.Prophet.ActiveProphecyProhibitsControl > 0)
            {
                if (RSSystem.RoomSettings.CurrentRoomSettings.abilityID == 3)
                {
                    if (currentCharacter != Characters.Default)
                    {
                        SwitchCharacter(Characters.Default, false);
                    }
                }
            }
        }

        void OnEnable()
        {
            if (isNPC)
                return;

            // These are static events, so the matching removal in OnDisable is what stops a
            // disabled or destroyed switcher from still being called.
            PolyMap.MapManager.PolyMapLoadedAction += OnMapLoaded;
            PolyMap.MapManager.PolyMapLoadedToEditorAction += OnMapLoaded;
            RoomEditor.PlayModeActivatedAction += UpdateAllowedCharacters;
            catHealth.PreDeathAction += DeathResetCharacter;
        }

        void OnDisable()
        {
            if (isNPC)
                return;

            PolyMap.MapManager.PolyMapLoadedAction -= OnMapLoaded;
            PolyMap.MapManager.PolyMapLoadedToEditorAction -= OnMapLoaded;
            RoomEditor.PlayModeActivatedAction -= UpdateAllowedCharacters;
            catHealth.PreDeathAction -= DeathResetCharacter;
        }

        /// <summary>
        /// The file name is ignored; normal map loads and editor map loads both end in the same
        /// reset.
        /// </summary>
        void OnMapLoaded(string file)
        {
            ResetCharacter();
        }

        void UpdateAllowedCharacters()
        {
            if (isNPC)
                return;

            // Default (0) is always allowed. Entries 0, 1 and 2 of availableFriends turn on 1, 2
            // and 3 when they equal 1, so the array must hold at least three entries when it is
            // not null.
            allowedCharacters = new List<int> { 0 };

            // A null availableFriends leaves only Default allowed, for example in a room with no
            // friend settings.
            if (RSSystem.RoomSettings.CurrentRoomSettings.availableFriends == null)
                return;

            if (RSSystem.RoomSettings.CurrentRoomSettings.availableFriends[0] == 1)
            {
                allowedCharacters.Add(1);
            }

            if (RSSystem.RoomSettings.CurrentRoomSettings.availableFriends[1] == 1)
            {
                allowedCharacters.Add(2);
            }

            if (RSSystem.RoomSettings.CurrentRoomSettings.availableFriends[2] == 1)
            {
                allowedCharacters.Add(3);
            }
        }

        void DeathResetCharacter()
        {
            if (isNPC)
                return;

            // The forced switch runs even when the cat is already Default. This reapplies the
            // default colors and still raises both events on every death. The list is rebuilt
            // after the switch, which is fine because Default does not need it.
            SwitchCharacter(Characters.Default, true);
            UpdateAllowedCharacters();
        }

        #region Reset/Switching
        void ResetCharacter()
        {
            if (isNPC)
                return;

            // Unlike the death reset, this switch is skipped when the cat is already Default, but
            // the allowed list is rebuilt either way.
            SwitchCharacter(Characters.Default);
            UpdateAllowedCharacters();
        }

        /// <summary>
        /// Steps through Default → Green → Blue → Red → Default, skipping characters that are not
        /// allowed. For example, from Default with only Red allowed, currentCharacter is set to
        /// Green, then to Blue, and then Red is switched to. With nothing but Default allowed, it
        /// reaches Red, falls to the default case, and switches to Default with Red reported as the
        /// "from" character.
        /// </summary>
        internal void CycleToNextCharacter()
        {
            if (isNPC)
                return;

            switch (currentCharacter)
            {
                case Characters.Default:
                    if (allowedCharacters.Contains((int)Characters.Green))
                    {
                        SwitchCharacter(Characters.Green);
                    }
                    else
                    {
                        // The direct assignment changes no visuals and raises no events. It only
                        // moves the cycle position so that the recursive call tests the next
                        // character.
                        currentCharacter = Characters.Green;
                        CycleToNextCharacter();
                    }
                    break;
                case Characters.Green:
                    if (allowedCharacters.Contains((int)Characters.Blue))
                    {
                        SwitchCharacter(Characters.Blue);
                    }
                    else
                    {
                        currentCharacter = Characters.Blue;
                        CycleToNextCharacter();
                    }
                    break;
                case Characters.Blue:
                    if (allowedCharacters.Contains((int)Characters.Red))
                    {
                        SwitchCharacter(Characters.Red);
                    }
                    else
                    {
                        currentCharacter = Characters.Red;
                        CycleToNextCharacter();
                    }
                    break;
                default:
                    SwitchCharacter(Characters.Default);
                    break;
            }
        }

        /// <summary>
        /// force only skips the same-character check. A character outside the allowed list is still
        /// refused.
        /// </summary>
        public void SwitchCharacter(Characters switchTo, bool force = false)
        {
            if (isNPC)
                return;

            // Do nothing if the switching character isn't switching to a new character.
            if (currentCharacter == switchTo && !force)
                return;

            // Default passes this check even when the list is empty.
            if (switchTo != Characters.Default && !allowedCharacters.Contains((int)switchTo))
                return;

            // Remember the currentCharacter that is SwitchingFrom
            Characters switchingFromCharacter = currentCharacter;

            // Set the currentCharacter to the switchTo character
            currentCharacter = switchTo;

            // Add temporary storage for the new character configuration
            Color characterColor = new Color();

            // Reset the time scale.
            TimeController.ResetTimeScale();

            // Switch to the new Character
            switch (currentCharacter)
            {
                // Switch into Default/White character
                case Characters.Default:

                    // Set the prefabs
                    characterColor = defaultCharacterConfiguration.color;
                    // The prefabs stored here are what GenerateFeatures builds from at the end of
                    // this method.
                    catPartManager.normalFeaturesPrefab = defaultCharacterConfiguration.featuresPrefab;
                    catPartManager.normalSecondaryFeaturesPrefab = defaultCharacterConfiguration.secondaryFeaturesPrefab;
                    catPartManager.liquidFeaturesPrefab = defaultCharacterConfiguration.liquidFeaturesPrefab;

                    // Set the idle effect color
                    catPartManager.liquidIdleEffect.transform.GetChild(0).GetComponent<SpriteRenderer>().color = defaultCharacterConfiguration.color;

                    // Set the active effect mesh color
                    catPartManager.liquidActiveEffect.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().color = defaultCharacterConfiguration.color;
                    break;


                // Switch into Red character
                case Characters.Red:

                    // Set the prefabs
                    characterColor = redCharacterConfiguration.color;
                    catPartManager.normalFeaturesPrefab = redCharacterConfiguration.featuresPrefab;
                    catPartManager.normalSecondaryFeaturesPrefab = redCharacterConfiguration.secondaryFeaturesPrefab;
                    catPartManager.liquidFeaturesPrefab = redCharacterConfiguration.liquidFeaturesPrefab;

                    // Set the idle effect color
                    catPartManager.liquidIdleEffect.transform.GetChild(0).GetComponent<SpriteRenderer>().color = redCharacterConfiguration.color;

                    // Set the active effect mesh color
                    catPartManager.liquidActiveEffect.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().color = redCharacterConfiguration.color;
                    break;


                // Switch into Green character
                case Characters.Green:

                    // Set the prefabs
                    characterColor = greenCharacterConfiguration.color;
                    catPartManager.normalFeaturesPrefab = greenCharacterConfiguration.featuresPrefab;
                    catPartManager.normalSecondaryFeaturesPrefab = greenCharacterConfiguration.secondaryFeaturesPrefab;
                    catPartManager.liquidFeaturesPrefab = greenCharacterConfiguration.liquidFeaturesPrefab;

                    // Set the idle effect color
                    catPartManager.liquidIdleEffect.transform.GetChild(0).GetComponent<SpriteRenderer>().color = greenCharacterConfiguration.color;

                    // Set the active effect mesh color
                    catPartManager.liquidActiveEffect.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().color = greenCharacterConfiguration.color;
                    break;


                // Switch into Blue character
                case Characters.Blue:

                    // Set the prefabs
                    characterColor = blueCharacterConfiguration.color;
                    catPartManager.normalFeaturesPrefab = blueCharacterConfiguration.featuresPrefab;
                    catPartManager.normalSecondaryFeaturesPrefab = blueCharacterConfiguration.secondaryFeaturesPrefab;
                    catPartManager.liquidFeaturesPrefab = blueCharacterConfiguration.liquidFeaturesPrefab;

                    // Set the idle effect color
                    catPartManager.liquidIdleEffect.transform.GetChild(0).GetComponent<SpriteRenderer>().color = blueCharacterConfiguration.color;

                    // Set the active effect mesh color
                    catPartManager.liquidActiveEffect.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().color = blueCharacterConfiguration.color;
                    break;


                // Any other enum value leaves the prefabs unchanged and characterColor at new
                // Color(), which is all zeros, so both state colors below become transparent
                // black.
                default:
                    break;
            }

            // Change the color of the cat state metaballs to match character color
            catControls.normalStateConfiguration.color = characterColor;
            // Both state configurations are updated, not just the active one, so a later change
            // between normal and liquid keeps the new color.
            catControls.liquidStateConfiguration.color = characterColor;

            // For colored characters, the first three children of the normal features prefab are
            // tinted white. The empty catch discards any exception, for example from a null
            // prefab, fewer than three children or a child without a SpriteRenderer, so the rest
            // of the switch still runs.
            try
            {
                // Default keeps whatever colors its feature children already have.
                if (currentCharacter != Characters.Default)
                {
                    // Set Eye, Nose and Mouth Color to white
                    catPartManager.normalFeaturesPrefab.transform.GetChild(0).GetComponent<SpriteRenderer>().color = Color.white;
                    catPartManager.normalFeaturesPrefab.transform.GetChild(1).GetComponent<SpriteRenderer>().color = Color.white;
                    catPartManager.normalFeaturesPrefab.transform.GetChild(2).GetComponent<SpriteRenderer>().color = Color.white;
                }
            }
            catch { }

            // Update the cat's colors by setting the state values
            switch (catControls.CurrentState)
            {
                // Only the Normal and Liquid states have the new color applied right away; in any
                // other state the updated configurations wait until one of them is applied.
                case State.Normal:
                    catControls.ApplyConfiguration(catControls.normalStateConfiguration);
                    break;
                case State.Liquid:
                    catControls.ApplyConfiguration(catControls.liquidStateConfiguration);
                    break;
            }

            // Re-genrate the features
            catPartManager.GenerateFeatures();

            // Fire the SwitchedAction events
            CharacterSwitchedAction?.Invoke(switchingFromCharacter, currentCharacter);
            // Both events fire after the features are regenerated, so listeners see the finished
            // character. The instance event is raised before the static one.
            StaticCharacterSwitchedAction?.Invoke(switchingFromCharacter, currentCharacter);
        }

        #endregion
    }
}
