using UnityEngine;
using UnityEngine.UI;
using PolyMap;

namespace RSSystem
{
    public class RoomSettingsUI : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake. Every static method here returns early while it is null, so calls made
        /// before this component wakes are ignored.
        /// </summary>
        private static RoomSettingsUI instance;

        [SerializeField] private Dropdown themeDropdown, musicDropdown, abilityDropdown;
        /// <summary>
        /// These three toggles map to slots 0, 1 and 2 of the room's availableFriends array, in
        /// that order.
        /// </summary>
        [SerializeField] private Toggle redToggle, greenToggle, blueToggle;
        [SerializeField] private Slider companionHealthDegradationMultiplierSlider;

        [SerializeField] private Toggle blueLiquidToggle, redDamageToggle;

        [SerializeField] private InputField creatorNameInputField;
        [SerializeField] private Toggle speedrunnableToggle;

        [SerializeField] private GameObject speedrunnablePackExplanationPrefab;

        [SerializeField] private GameObject packImageUI;

        private void Awake()
        {
            // If more than one of these components wakes, the last one to do so becomes the
            // instance.
            instance = this;
        }

        private void OnEnable()
        {
            // Reset only runs on editor exit while this component is enabled, and the matching
            // unsubscribe in OnDisable stops a disabled panel from being refreshed.
            RoomEditor.EditorExitAction += Reset;
        }

        private void OnDisable()
        {
            RoomEditor.EditorExitAction -= Reset;
        }

        public static void Reset()
        {
            UpdateDataToUI();
        }

        /// <summary>
        /// Takes an int so that a UI event can pass the effect as a plain number, which is cast to
        /// the UIAudio.Effect enum.
        /// </summary>
        public void PlayUISFX(int sfx)
        {
            UIAudio.PlayAudio((UIAudio.Effect)sfx);
        }

        /// <summary>
        /// Copies the current room and world-pack settings into the controls. It only runs in Edit
        /// mode.
        /// </summary>
        public static void UpdateDataToUI()
        {
            if (!instance)
                return;
            if (RoomEditor.CurrentMode != RoomEditor.EditorMode.Edit)
                return;

            instance.themeDropdown.value = RoomSettings.CurrentRoomSettings.themeID;
            instance.musicDropdown.value = RoomSettings.CurrentRoomSettings.musicID;
            instance.abilityDropdown.value = RoomSettings.CurrentRoomSettings.abilityID;

            // A missing friends array is replaced with three zeros, so all three toggles show off.
            if (RoomSettings.CurrentRoomSettings.availableFriends == null)
            {
                RoomSettings.CurrentRoomSettings.availableFriends = new int[3];
            }

            // Only a stored value of exactly 1 turns a toggle on. A value of 0, 2 or any other
            // number shows it as off.
            instance.redToggle.isOn = RoomSettings.CurrentRoomSettings.availableFriends[0] == 1 ? true : false;
            instance.greenToggle.isOn = RoomSettings.CurrentRoomSettings.availableFriends[1] == 1 ? true : false;
            instance.blueToggle.isOn = RoomSettings.CurrentRoomSettings.availableFriends[2] == 1 ? true : false;

            instance.blueLiquidToggle.isOn = RoomSettings.CurrentRoomSettings.blueLiquid;
            instance.redDamageToggle.isOn = RoomSettings.CurrentRoomSettings.redDamageFlash;

            instance.companionHealthDegradationMultiplierSlider.value = RoomSettings.CurrentRoomSettings.companionHealthDegradationMultiplier;

            instance.creatorNameInputField.text = WorldPackSettings.CurrentWorldPackSettings.creator;

            // Listeners are removed before isOn is set, so loading a saved true does not open the
            // explanation panel. Both listeners are then added again, which keeps one copy of each
            // however often this runs.
            instance.speedrunnableToggle.onValueChanged.RemoveAllListeners();
            instance.speedrunnableToggle.isOn = WorldPackSettings.CurrentWorldPackSettings.speedrunnable;
            instance.speedrunnableToggle.onValueChanged.AddListener(delegate { instance.OnSpeedrunnableToggle(); });

            instance.speedrunnableToggle.onValueChanged.AddListener(delegate { UIAudio.PlayAudio(UIAudio.Effect.SecondaryClick); });
        }

        /// <summary>
        /// Unlike UpdateDataToUI, this has no editor-mode check and writes back whenever the
        /// instance exists.
        /// </summary>
        public static void UpdateDataFromUI()
        {
            if (!instance)
                return;

            RoomSettings.UpdateGUID();

            RoomSettings.CurrentRoomSettings.themeID = instance.themeDropdown.value;
            RoomSettings.CurrentRoomSettings.musicID = instance.musicDropdown.value;
            RoomSettings.CurrentRoomSettings.abilityID = instance.abilityDropdown.value;

            // A new three-slot array is built on every call, with 1 for on and 0 for off.
            RoomSettings.CurrentRoomSettings.availableFriends = new int[3] { instance.redToggle.isOn ? 1 : 0, instance.greenToggle.isOn ? 1 : 0, instance.blueToggle.isOn ? 1 : 0 };

            RoomSettings.CurrentRoomSettings.blueLiquid = instance.blueLiquidToggle.isOn;
            RoomSettings.CurrentRoomSettings.redDamageFlash = instance.redDamageToggle.isOn;

            // The cast truncates the slider value, so 2.7 is stored as 2.
            RoomSettings.CurrentRoomSettings.companionHealthDegradationMultiplier = (int)instance.companionHealthDegradationMultiplierSlider.value;

            // An empty field leaves the stored creator name unchanged rather than clearing it.
            if (instance.creatorNameInputField.text != string.Empty)
                WorldPackSettings.SetCreatorName(instance.creatorNameInputField.text);

            RoomEditor.CheckVoidLineActive();

            WorldPackSettings.SetSpeedrunnable(instance.speedrunnableToggle.isOn);
        }

        /// <summary>
        /// Only switching the toggle on shows the explanation. Switching it off does nothing here.
        /// </summary>
        public void OnSpeedrunnableToggle()
        {
            if (instance.speedrunnableToggle.isOn)
            {
                // The panel is placed under this object's grandparent.
                GameObject explanation = Instantiate(speedrunnablePackExplanationPrefab, transform.parent.parent);

                // The Button on child index 1 destroys the panel 1.5 seconds after it is clicked.
                explanation.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(() => { Destroy(explanation, 1.5f); });

                UITransitions.UIMovement move = explanation.GetComponent<UITransitions.UIMovement>();

                move.Close(true, false);
                move.Open(false, false);
            }
        }

        public void SpawnPackImageSelectionUI()
        {
            // The parent is looked up by name on each call. If no object named "Canvas Manager"
            // exists, Find returns null and accessing .transform throws.
            Instantiate(packImageUI, GameObject.Find("Canvas Manager").transform);
        }

        public void CloseSettingsUI()
        {
            // The settings are saved first and then loaded back from savedMapName, so the
            // in-memory settings match what the file holds.
            RoomSettings.SaveSettingsToFile();

            RoomSettings.LoadSettingsFromFile(RoomSettings.savedMapName);
        }
    }
}
