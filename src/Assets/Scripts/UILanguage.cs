/*
 * Keeps one persistent UILanguage object that reads a JSON language file from the streaming assets
 * folder into a static UILang struct, then asks every registered UILanguageSetter to refresh its
 * text. Start picks the surviving instance and keeps it alive across scene loads. If nothing has
 * been loaded yet, Start also requests "en-US". LoadLanguage can later be called with another
 * identifier and runs through that same instance's coroutine. CurrentLanguage, the setter list and
 * the loaded flag are static and shared by every caller, and LoadLanguage depends on Start having
 * already stored the instance it uses.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Language
{
    /// <summary>
    /// The used UI Language. There can only be one (and that's what Level Finale defaults to).
    /// To set font sizes, change fonts or do other stuff per-language, simply put these
    /// conditions in any text setters you have:
    /// if (UILanguage.CurrentLanguage.LANG_CODE_IEFT == "de")
    /// {
    ///    GetComponent<Text>().fontSize = 70;
    /// }
    /// </summary>
    public class UILanguage : MonoBehaviour
    {

        /// <summary>
        /// Starts as a default UILang whose string fields are all null, so text read before any
        /// file loads comes back null. UILang is a struct, so each read of this property returns a
        /// copy. Callers cannot change a field of the stored value through it. Only
        /// LoadLanguageCoroutine replaces it, through the private setter.
        /// </summary>
        public static UILang CurrentLanguage { get; private set; } = new UILang();
        /// <summary>
        /// UpdateText is called on every entry, in list order, each time a language file has been
        /// parsed. This class only reads the list, so setters are added to it elsewhere through
        /// this public property. An entry whose UpdateText throws ends the pass early, as described
        /// at UpdateAllSetters.
        /// </summary>
        public static List<UILanguageSetter> UILanguageSetters { get; set; } = new List<UILanguageSetter>(); // All those bois
        /// <summary>
        /// Set to true right after LoadLanguage starts its coroutine, and nothing in this class
        /// sets it back to false. Start reads it so that a later UILanguage instance does not
        /// overwrite an already chosen language with the "en-US" default.
        /// </summary>
        static bool LanguageLoaded = false; // Is a language even loaded?

        /// <summary>
        /// The one surviving component. LoadLanguage starts its coroutine on this object, so this
        /// field must be set before LoadLanguage is called.
        /// </summary>
        private static UILanguage instance;

        public void Start()
        {
            // Ensure only one instance and maintain through scenes (run at startup)
            if (instance)
            {
                // Unity's truth test on instance treats a destroyed object as false, so this
                // branch runs only while a live instance exists. In that case the extra copy
                // removes its whole GameObject and returns before it touches any shared state.
                Destroy(gameObject);
                return;
            }

            // Must be assigned before the LoadLanguage call below, which starts its coroutine
            // through this field. In the other order that call would hit a null instance and only
            // log an error.
            instance = this;

            // Load the language (only if it hasn't already been set)
            if (!LanguageLoaded)
                LoadLanguage("en-US");

            // Keeps this GameObject alive across scene loads, and with it the host for the load
            // coroutine. This is why the duplicate check above is needed when a scene loaded later
            // contains another UILanguage.
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Requets loading a UI Language file with a specific culture identifier (e.g. "en-US").
        /// </summary>
        /// <param name="identifier">The culture identifier of the language to load (e.g. en-US).</param>
        public static void LoadLanguage(string identifier)
        {
            // StartCoroutine runs the coroutine body up to its first yield before it returns. The
            // file is therefore read, parsed and pushed to the setters during this call, before
            // the flag below is set. If instance is null because no UILanguage has run Start yet,
            // the NullReferenceException lands in the catch. LanguageLoaded then stays false, so a
            // later Start still falls back to "en-US".
            try
            {
                instance.StartCoroutine(instance.LoadLanguageCoroutine(identifier));
                // Set once StartCoroutine returns without throwing. It records that a load was
                // started, and nothing here clears it again.
                LanguageLoaded = true;
            }
            catch (Exception e)
            {
                // Errors are logged rather than rethrown, so the caller gets no signal that the
                // load failed. When the coroutine never started, CurrentLanguage keeps its
                // previous value, which may still be the all-null default.
                Debug.LogError("[UILANGUAGE] Error loading UI language file. More info below.");
                Debug.LogError(e);
            }
        }

        // Handles loading a language file. Called on a coroutine so that it doesn't immediately
        // get ignored when we call it.
        private IEnumerator LoadLanguageCoroutine(string identifier)
        {
            // First read in the language file
            CurrentLanguage = JsonUtility.FromJson<UILang>(
                File.ReadAllText(
                    Path.Combine(Application.streamingAssetsPath, "lang", identifier + ".uilang")));
            // The file read above is at streamingAssetsPath/lang/<identifier>.uilang; for example,
            // "de" gives .../lang/de.uilang. JsonUtility matches JSON keys to UILang field names
            // exactly, leaves a field null when its key is absent, and ignores keys that match no
            // field. This message therefore does not mean every string was present.
            Debug.Log("[UILANGUAGE] UI language " + identifier + " loaded successfully.");

            // Then, make all the text bits get the new strings
            UpdateAllSetters();

            // Make sure the changes are done before we allow scene changes
            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Walks the shared setter list once, in order, calling UpdateText on each entry so it
        /// picks up the new CurrentLanguage. The coroutine calls this only after assigning
        /// CurrentLanguage, which is why setters see the new strings rather than the old ones. The
        /// method is static and touches no instance state.
        /// </summary>
        private static void UpdateAllSetters()
        {
            // A single try wraps the whole loop, so the first exception ends the pass. With
            // setters A, B and C where B throws, A is updated, C keeps its old text and the
            // success message is skipped.
            try
            {
                // A List enumerator throws InvalidOperationException if the list is added to or
                // removed from while this loop runs, for instance from inside UpdateText. That
                // exception lands in the catch below like any other.
                foreach (var setter in UILanguageSetters)
                {
                    setter.UpdateText();
                }
            }
            catch(Exception ex)
            {
                Debug.Log("[UILANGUAGE] Error updating UI language setters. More info below.");
                Debug.LogError(ex);
                // Returning here skips the success message, so when that message is missing from
                // the log, the pass stopped early.
                return;
            }

            // Reached only when every entry was updated without throwing, and also when the list
            // is empty.
            Debug.Log("[UILANGUAGE] All UI language setters updated successfully.");
        }

        /// <summary>
        /// Holds all of the contents for a language to be injected into the UI of the game.
        /// </summary>
        public struct UILang
        {
            /// <summary>
            /// Native Presentation Name (e.g. English (US), Deutsch, עִברִית, 日本語).
            /// </summary>
            public String LANG_NAME;

            /// <summary>
            /// English Presentation Name (e.g. English (US), German, Hebrew, Japanese).
            /// </summary>
            public String LANG_NAME_ENGLISH;

            /// <summary>
            /// IEFT language tag registered for the language (e.g. en-US, de, he, ja).
            /// </summary>
            public String LANG_CODE_IEFT;

            #region fields

            // Generic strings that can be re-used across the whole game
            public String GENERIC_UIACTION_CLOSE;
            /// <summary>
            /// JsonUtility fills every public field of UILang from the key with the same name in
            /// the .uilang file, matching exact spelling and case; for example,
            /// GENERIC_UIACTION_BACK only gets text from a "GENERIC_UIACTION_BACK" key. Renaming a
            /// field here without renaming the key in every language file leaves that field null
            /// after loading.
            /// </summary>
            public String GENERIC_UIACTION_BACK;
            public String GENERIC_UIACTION_NEW;
            public String GENERIC_UIACTION_LOAD;
            public String GENERIC_UIACTION_MOVE;
            public String GENERIC_UIACTION_ZOOM;
            public String GENERIC_UIACTION_SAVE;
            public String GENERIC_UIACTION_DELETE;
            public String GENERIC_UIACTION_EDIT;
            public String GENERIC_UIACTION_DUPLICATE;
            public String GENERIC_UIACTION_RENAME;
            public String GENERIC_UIACTION_CONFIRM;
            public String GENERIC_UIACTION_APPLY;
            public String GENERIC_UIACTION_PLAY;
            public String GENERIC_UIACTION_YES;
            public String GENERIC_UIACTION_NO;
            public String GENERIC_UIACTION_CONTINUE;
            public String GENERIC_UIACTION_CANCEL;
            public String GENERIC_UIACTION_TRYAGAIN;
            public String GENERIC_UIACTION_UNDO;
            public String GENERIC_UIACTION_REDO;
            public String GENERIC_UIACTION_CLICK;
            public String GENERIC_UIACTION_HOLD;
            public String GENERIC_UIACTION_DRAG;
            public String GENERIC_UIACTION_PRESS;
            public String GENERIC_UIACTION_TAP;
            public String GENERIC_UIACTION_DOUBLETAP;
            public String GENERIC_UIACTION_PINCH;

            /// <summary>
            /// JsonUtility reads only public fields like these. Turning one into a property or
            /// making it private would stop it from being filled, and the parser would report no
            /// error.
            /// </summary>
            public String GENERIC_UILABEL_POSITION;
            public String GENERIC_UILABEL_ROTATION;
            public String GENERIC_UILABEL_SPEED;
            public String GENERIC_UILABEL_FREQUENCY;
            public String GENERIC_UILABEL_TURBO;
            public String GENERIC_UILABEL_SIZE;
            public String GENERIC_UILABEL_DELAY;
            public String GENERIC_UILABEL_DURATION;
            public String GENERIC_DURATION_INFINITE;

            /// <summary>
            /// The order of keys in the file does not matter, because JSON object members are
            /// matched by name. A translator may group or sort keys differently from the field
            /// order here.
            /// </summary>
            public String GENERIC_DIRECTION_DOWN;
            public String GENERIC_DIRECTION_UP;
            public String GENERIC_DIRECTION_LEFT;
            public String GENERIC_DIRECTION_RIGHT;
            public String GENERIC_MUSIC;

            /// <summary>
            /// Each value is taken exactly as written in the JSON string once JSON escapes are
            /// resolved, so a "\n" in the file becomes a line break in the loaded text.
            /// </summary>
            public String GENERIC_THEME;
            public String GENERIC_WORLD;
            public String GENERIC_WORLDS;
            public String GENERIC_ROOM;
            public String GENERIC_ROOMS;
            public String GENERIC_SHARE;
            public String GENERIC_GUIDE;

            // Ability names
            public String GENERIC_ABILITY;
            /// <summary>
            /// Keys in a file that match no field here, such as one left over after a field was
            /// removed, are skipped without an error. Stale entries in language files therefore go
            /// unnoticed.
            /// </summary>
            public String GENERIC_ABILITY_NOTHING;
            public String GENERIC_ABILITY_FLOAT;
            public String GENERIC_ABILITY_PICKUP;
            public String GENERIC_ABILITY_SWITCH;
            public String GENERIC_ABILITY_COMPANION;
            public String GENERIC_ABILITY_LIGHT;
            public String GENERIC_ABILITY_ICE;
            public String GENERIC_ABILITY_HOOKSHOT;

            /// <summary>
            /// String here and string elsewhere in this struct name the same System.String type.
            /// The mix has no effect on how the fields load or compare.
            /// </summary>
            public String GENERIC_CHARACTER_NARRATOR;
            public String GENERIC_CHARACTER_LUMI;
            public String GENERIC_CHARACTER_RED;
            public String GENERIC_CHARACTER_GREEN;
            public String GENERIC_CHARACTER_BLUE;
            public String GENERIC_CHARACTER_PURPLE;

            // Player actions
            public String GENERIC_PLAYERACTION_STOPMOVING;
            /// <summary>
            /// UILang is a struct, so each read of UILanguage.CurrentLanguage copies all of these
            /// references, though the strings themselves are shared rather than duplicated. A copy
            /// that a caller keeps keeps showing the old language after a reload.
            /// </summary>
            public String GENERIC_PLAYERACTION_MOVELEFT;
            public String GENERIC_PLAYERACTION_MOVERIGHT;
            public String GENERIC_PLAYERACTION_JUMP;
            public String GENERIC_PLAYERACTION_CLIMB;
            public String GENERIC_PLAYERACTION_STOPCLIMBING;
            public String GENERIC_PLAYERACTION_TURNINTOSOLID;
            public String GENERIC_PLAYERACTION_TURNINTOLIQUID;
            public String GENERIC_PLAYERACTION_UNFREEZE;
            public String GENERIC_PLAYERACTION_FREEZE;
            public String GENERIC_PLAYERACTION_SHOW;
            public String GENERIC_PLAYERACTION_HIDE;

            /// <summary>
            /// Until a file loads, these fields, like every field here, hold null. Concatenating
            /// one into a string adds nothing, while calling a method on one throws.
            /// </summary>
            public String GENERIC_INPUT_KEYBOARD;
            public String GENERIC_INPUT_CONTROLLER;

            // INTRO SCREEN ---------------------------
            public string INTRO_LOADING;

            // Warning screen
            public string INTRO_WARNING_TITLE;
            /// <summary>
            /// Separate fields per input kind mean a language file must supply each variant. A file
            /// that fills only the keyboard line leaves the controller and mobile lines null.
            /// </summary>
            public string INTRO_WARNING_DESCRIPTION;
            public string INTRO_WARNING_INSTRUCTION_KEYBOARD;
            public string INTRO_WARNING_INSTRUCTION_CONTROLLER;
            public string INTRO_WARNING_INSTRUCTION_MOBILE;

            // TITLESCREEN ---------------------------
            public string TITLESCREEN_BUTTON_START;
            public string TITLESCREEN_BUTTON_EDIT;
            public string TITLESCREEN_BUTTON_SETTINGS;
            public string TITLESCREEN_BUTTON_EXIT;

            // LEVEL SELECT SCREEN ---------------------------
            public string LEVELSELECTSCREEN_MOBILE_CLOUDSAVE_LOADING;
            /// <summary>
            /// The PC, STEAM, ANDROID and IOS variants are parallel keys. UILang has no notion of
            /// the running platform, so each language file needs all four filled.
            /// </summary>
            public string LEVELSELECTSCREEN_COMMUNITY_WORKSHOP_LOADING;
            public string LEVELSELECTSCREEN_COMMUNITY_TUTORIAL_PC;
            public string LEVELSELECTSCREEN_COMMUNITY_TUTORIAL_STEAM;
            public string LEVELSELECTSCREEN_COMMUNITY_TUTORIAL_ANDROID;
            public string LEVELSELECTSCREEN_COMMUNITY_TUTORIAL_IOS;
            public string LEVELSELECTSCREEN_COMMUNITY_BUTTON_IMPORTPACK;

            // SPEEDRUN START SCREEN --------------------------
            public string LEVELSELECTSCREEN_SPEEDRUN_TITLE;
            /// <summary>
            /// ALLWORLDS and THISWORLDONLY are two independent keys, and nothing in this struct
            /// links them or chooses between them.
            /// </summary>
            public string LEVELSELECTSCREEN_SPEEDRUN_DESCRIPTION_ALLWORLDS;
            public string LEVELSELECTSCREEN_SPEEDRUN_DESCRIPTION_THISWORLDONLY;

            // INTRO CUTSCENE ------------------------------
            public string PROPHECY_SKIP_PC;
            public string PROPHECY_SKIP_MOBILE;

            // SETTINGS SCREEN
            public string SETTINGSSCREEN_TITLE;
            /// <summary>
            /// Adding a settings label takes matching edits in two places: the field here and the
            /// key in each .uilang file. A file that lacks the key leaves the field null in that
            /// language only.
            /// </summary>
            public string SETTINGSSCREEN_RESOLUTION_TITLE;
            public string SETTINGSSCREEN_ASPECTRATIO_TITLE;
            public string SETTINGSSCREEN_FULLSCREEN_TOGGLE_LABEL;
            public string SETTINGSSCREEN_FULLSCREENMODE_TITLE;
            public string SETTINGSSCREEN_FULLSCREENMODE_DROPDOWN_EXCLUSIVE;
            public string SETTINGSSCREEN_FULLSCREENMODE_DROPDOWN_NOBORDER;
            public string SETTINGSSCREEN_FULLSCREENMODE_DROPDOWN_MAXIMIZED;
            public string SETTINGSSCREEN_VOLUME_SLIDER_LABEL;
            public string SETTINGSSCREEN_MUSICVOLUME_SLIDER_LABEL;
            public string SETTINGSSCREEN_REMOVEFLASHES_TOGGLE_LABEL;
            public string SETTINGSSCREEN_METABALLS_TOGGLE_LABEL;
            public string SETTINGSSCREEN_DISABLEPOSTPROCESSING_TOGGLE_LABEL;
            public string SETTINGSSCREEN_USETOUCHJOYSTICK_TOGGLE_LABEL;
            public string SETTINGSSCREEN_CONTROLS_BUTTON;
            public string SETTINGSSCREEN_ADJUSTTOUCHCONTROLS_BUTTON;
            public string SETTINGSSCREEN_ENDTOUCHCONTROLADJUST_BUTTON;
            public string SETTINGSSCREEN_RESETTOUCHCONTROLADJUST_BUTTON;

            // CONTROLS SCREEN
            public string CONTROLSSCREEN_TITLE;
            public string CONTROLSSCREEN_LISTENING;

            // Template List Screen
            public string LISTSCREEN_NOTIMESTAMP;
            public string LISTSCREEN_CREATEDBY;
            public string LISTSCREEN_NOCREATOR;

            // Community pack import notifications
            public string NEWCOMMUNITYPACKIMPORTED_SINGULAR_TITLE;
            /// <summary>
            /// Singular and plural forms are stored as separate keys. The struct holds plain
            /// strings with no plural rules, so a count alone cannot pick between them here.
            /// </summary>
            public string NEWCOMMUNITYPACKIMPORTED_MULTIPLE_TITLE;
            public string NEWCOMMUNITYPACKIMPORTED_SINGULAR_MESSAGE;
            public string NEWCOMMUNITYPACKIMPORTED_MULTIPLE_MESSAGE;
            public string NEWCOMMUNITYPACKIMPORTED_OPENCOMMUNITYPACKLIST;
            public string COMMUNITYPACKFAILEDIMPORT_TITLE;
            public string COMMUNITYPACKFAILEDIMPORT_MESSAGE;

            // Editor Start
            public string EDITOR_START_TITLE;
            public string EDITOR_START_BUTTON_CREATE;
            public string EDITOR_START_BUTTON_LOAD;

            // Controller Warning
            public string EDITOR_CONTROLLERWARNING_TITLE;
            public string EDITOR_CONTROLLERWARNING_MESSAGE;

            // Editor Pickers
            public string EDITOR_LOAD_TITLE;
            public string EDITOR_CREATE_TITLE;
            public string EDITOR_CREATE_INPUTFIELD_PLACEHOLDER_PACK;
            public string EDITOR_CREATE_INPUTFIELD_PLACEHOLDER_WORLD;
            public string EDITOR_CREATE_INPUTFIELD_PLACEHOLDER_ROOM;
            public string EDITOR_PICKER_MAXIMUMREACHED;
            public string EDITOR_RENAME_TITLE;

            // Share/Upload Failure
            public string EDITOR_UNABLETOSHARE_TITLE;
            public string EDITOR_UNABLETOSHARE_FIX_BUTTON;
            public string EDITOR_UNABLETOSHARE_STUCKINWALL_MESSAGE_SINGULAR;
            public string EDITOR_UNABLETOSHARE_STUCKINWALL_MESSAGE_MULTIPLE;
            public string EDITOR_UNABLETOSHARE_ITEMMAXCOSTEXCEEDED;

            // Editor Toasts
            public string EDITOR_TOAST_ROOMSAVED;
            /// <summary>
            /// Reads from this struct are plain field reads with no fallback language. A key
            /// missing from, say, de.uilang does not borrow the en-US text; it stays null.
            /// </summary>
            public string EDITOR_TOAST_ONLYONECHECKPOINT;
            public string EDITOR_TOAST_LOCKTOGRIDTOGGLEON;
            public string EDITOR_TOAST_LOCKTOGRIDTOGGLEOFF;
            public string EDITOR_TOAST_UNDO_NOTHINGLEFT;
            public string EDITOR_TOAST_UNDO_ITEMCREATE;
            public string EDITOR_TOAST_UNDO_ITEMDELETE;
            public string EDITOR_TOAST_UNDO_ITEMEDIT;
            public string EDITOR_TOAST_UNDO_ITEMMOVE;
            public string EDITOR_TOAST_UNDO_SHAPEEDIT;

            // Editor Info
            public string EDITOR_PLAYTESTEXPLANATION_TITLE;
            /// <summary>
            /// Every load parses the file into a fresh UILang. A field whose key was dropped from
            /// the new file does not keep the previous language's text; it becomes null.
            /// </summary>
            public string EDITOR_PLAYTESTEXPLANATION_DESCRIPTION;
            public string EDITOR_PLAYTEST_NOTIFICATION;

            // Share/Upload Success
            public string SHARESCREEN_SUCCESS_TITLE;
            public string SHARESCREEN_SUCCESS_MESSAGE_PCGENERIC;
            public string SHARESCREEN_SUCCESS_MESSAGE_PCSTEAM;
            public string SHARESCREEN_SUCCESS_MESSAGE_MOBILE;
            public string SHARESCREEN_SUCCESS_OPENFILEBROWSER_BUTTON;
            public string SHARESCREEN_SUCCESS_STARTSTEAMWORKSHOPSUBMISSION_BUTTON;
            public string SHARESCREEN_SUCCESS_SEND_BUTTON;

            // Share/Upload Progression Failure
            public string SHARESCREEN_FAIL_TITLE;
            public string SHARESCREEN_FAIL_MESSAGE;

            // XML Checks Failure
            public string SHARESCREEN_CHECKSFAILED_TITLE;
            public string SHARESCREEN_CHECKSFAILED_MESSAGE_SINGULAR;
            public string SHARESCREEN_CHECKSFAILED_MESSAGE_MULTIPLE;
            public string SHARESCREEN_CHECKSFAILED_MESSAGE_EXPLANATION_SINGULAR;
            public string SHARESCREEN_CHECKSFAILED_MESSAGE_EXPLANATION_MULTIPLE;
            public string SHARESCREEN_CHECKSFAILED_LIST_ANDOTHERS;

            // Progression Check Failed
            public string SHARESCREEN_PROGRESSIONFAILED_MESSAGE;
            public string SHARESCREEN_PROGRESSIONFAILED_MESSAGE_EXPLANATION;

            // Workshop UI stuff
            public string SHARESCREEN_WORKSHOP_ITEMNAME_PLACEHOLDER;
            public string SHARESCREEN_WORKSHOP_DESCRIPTION_PLACEHOLDER;
            public string SHARESCREEN_WORKSHOP_UPDATENOTE_PLACEHOLDER;
            public string SHARESCREEN_WORKSHOP_MAKEPUBLIC_TOGGLE_LABEL;
            public string SHARESCREEN_WORKSHOP_FEATUREIMAGE_BUTTON_ADD;
            public string SHARESCREEN_WORKSHOP_FEATUREIMAGE_BUTTON_UPDATE;
            public string SHARESCREEN_WORKSHOP_FEATUREIMAGE_BUTTON_CHANGE;
            public string SHARESCREEN_WORKSHOP_IMAGE_NOTICE;

            // Workshop Upload Processes
            public string SHARESCREEN_WORKSHOP_UPLOADPROCESS_START;
            /// <summary>
            /// JsonUtility parses the whole file in one call. One malformed value anywhere, even in
            /// a rarely shown upload message, makes the whole parse fail rather than just this
            /// field.
            /// </summary>
            public string SHARESCREEN_WORKSHOP_UPLOADPROCESS_CREATINGNEW;
            public string SHARESCREEN_WORKSHOP_UPLOADPROCESS_UPDATINGOLD;
            public string SHARESCREEN_WORKSHOP_UPLOADPROCESS_GETTINGDATAFROMPREVIOUSVERSION;
            public string SHARESCREEN_WORKSHOP_UPLOADPROCESS_NEEDSWORKSHOPLEGALAGREEMENT;
            public string SHARESCREEN_WORKSHOP_UPLOADPROCESS_ITEMCREATED;
            public string SHARESCREEN_WORKSHOP_UPLOADPROCESS_ITEMUPDATED;

            // Workshop Upload Messages
            public string SHARESCREEN_WORKSHOP_FAIL_GENERICMESSAGE;
            public string SHARESCREEN_WORKSHOP_FAIL_ERRORMESSAGESTART;
            public string SHARESCREEN_WORKSHOP_FAIL_MISSINGNECESSARYINFORMATION;
            public string SHARESCREEN_WORKSHOP_SUCCESS_MESSAGE;
            public string SHARESCREEN_WORKSHOP_SUCCESS_OPENWORKSHOPITEM_BUTTON;

            // Progression Check
            public string SHARESCREEN_PROGRESSIONCHECK_TITLE;
            public string SHARESCREEN_PROGRESSIONCHECK_NOTICE;
            public string SHARESCREEN_PROGRESSIONCHECK_STARTPLAYTEST_BUTTON;

            // Room Settings Popup
            public string EDITOR_ROOMSETTINGS_TITLE;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_TITLE;
            /// <summary>
            /// The theme entries form a numbered run from THEME1 to THEME31, one field each,
            /// because JsonUtility cannot load a dictionary. A thirty-second theme would need its
            /// own new field here and a matching key in every file.
            /// </summary>
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME1;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME2;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME3;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME4;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME5;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME6;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME7;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME8;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME9;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME10;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME11;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME12;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME13;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME14;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME15;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME16;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME17;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME18;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME19;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME20;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME21;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME22;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME23;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME24;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME25;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME26;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME27;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME28;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME29;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME30;
            public string EDITOR_ROOMSETTINGS_ROOMTHEME_DROPDOWN_THEME31;
            public string EDITOR_ROOMSETTINGS_MUSIC_DROPDOWN_NOMUSIC;
            public string EDITOR_ROOMSETTINGS_AVAILABLEFRIENDS_LABEL;
            public string EDITOR_ROOMSETTINGS_COMPANIONHEALTHLOSS_SLIDER_LABEL;
            public string EDITOR_ROOMSETTINGS_BLUELIQUID_TOGGLE_LABEL;
            public string EDITOR_ROOMSETTINGS_REDDAMAGE_TOGGLE_LABEL;
            public string EDITOR_ROOMSETTINGS_USESVOID_TOGGLE_LABEL;
            public string EDITOR_ROOMSETTINGS_CREATOR_INPUTFIELD_LABEL;
            public string EDITOR_ROOMSETTINGS_CREATOR_INPUTFIELD_PLACEHOLDER;
            public string EDITOR_ROOMSETTINGS_UPDATEPACKIMAGE_BUTTON;
            public string EDITOR_ROOMSETTINGS_SPEEDRUNNABLE_TOGGLE_LABEL;
            public string EDITOR_ROOMSETTINGS_SPEEDRUNNABLE_NOTICE_TITLE;
            public string EDITOR_ROOMSETTINGS_SPEEDRUNNABLE_NOTICE_DESCRIPTION;

            // Set Pack Feature (workshop) image popup
            public string EDITOR_PACKFEATUREIMAGE_TITLE;
            public string EDITOR_PACKFEATUREIMAGE_CUSTOMIMAGE_BUTTON;
            public string EDITOR_PACKFEATUREIMAGE_CUSTOMIMAGE_NOTICE;
            public string EDITOR_PACKFEATUREIMAGE_TAKESCREENSHOT_BUTTON;
            public string EDITOR_PACKFEATURESCREENSHOT_GUIDE_TOP;
            public string EDITOR_PACKFEATURESCREENSHOT_GUIDE_TOP_MOBILE;
            public string EDITOR_PACKFEATURESCREENSHOT_GUIDE_BOTTOM;

            // All the data editor stuff
            public string EDITOR_DATAEDITOR_DOOR_TITLE;
            /// <summary>
            /// The data editor labels are flat fields too. The nesting in their names is only a
            /// naming pattern, since JsonUtility sees one flat object with no sub-objects for DOOR,
            /// SPINNER and the rest.
            /// </summary>
            public string EDITOR_DATAEDITOR_DOOR_DROPDOWN_CONNECTEDTO;
            public string EDITOR_DATAEDITOR_DOOR_ENDPACK_TOGGLE_LABEL;

            public string EDITOR_DATAEDITOR_SPINNER_TITLE;
            public string EDITOR_DATAEDITOR_SPINNER_RESETROTATIONONVISIBLE_TOGGLE_LABEL;

            public string EDITOR_DATAEDITOR_PROJECTILEDISPENSER_TITLE;
            public string EDITOR_DATAEDITOR_PROJECTILEDISPENSER_TYPE_TITLE;
            public string EDITOR_DATAEDITOR_PROJECTILEDISPENSER_TYPE_DROPDOWN_TITLE;
            public string EDITOR_DATAEDITOR_PROJECTILEDISPENSER_TYPE_DROPDOWN_BASIC;
            public string EDITOR_DATAEDITOR_PROJECTILEDISPENSER_TYPE_DROPDOWN_CANNONBALL;
            public string EDITOR_DATAEDITOR_PROJECTILEDISPENSER_TYPE_DROPDOWN_EXPLOSIVECANNONBALL;
            public string EDITOR_DATAEDITOR_PROJECTILEDISPENSER_TYPE_DROPDOWN_HOMING;

            public string EDITOR_DATAEDITOR_NPCACTION_TITLE;
            public string EDITOR_DATAEDITOR_NPCACTION_TYPE_TITLE;

            public string EDITOR_DATAEDITOR_NPCSPAWNPOINT_TITLE;
            public string EDITOR_DATAEDITOR_NPCSPAWNPOINT_TYPE_TITLE;
            public string EDITOR_DATAEDITOR_NPCSPAWNPOINT_TYPE_DROPDOWN_RED;
            public string EDITOR_DATAEDITOR_NPCSPAWNPOINT_TYPE_DROPDOWN_GREEN;
            public string EDITOR_DATAEDITOR_NPCSPAWNPOINT_TYPE_DROPDOWN_BLUE;
            public string EDITOR_DATAEDITOR_NPCSPAWNPOINT_TYPE_DROPDOWN_PURPLE;

            public string EDITOR_DATAEDITOR_ABILITYRING_TITLE;
            public string EDITOR_DATAEDITOR_ABILITYRING_FAST_TOGGLE_LABEL;

            public string EDITOR_DATAEDITOR_CANNON_TITLE;
            public string EDITOR_DATAEDITOR_CANNON_LAUNCHFORCE_SLIDER_LABEL;

            public string EDITOR_DATAEDITOR_MOVINGLINE_TITLE;
            public string EDITOR_DATAEDITOR_MOVINGLINE_PINGPONG_TOGGLE_LABEL;
            public string EDITOR_DATAEDITOR_MOVINGLINE_STARTONPLAYERCOLLISION_TOGGLE_LABEL;

            public string EDITOR_DATAEDITOR_LIGHT_TITLE;
            public string EDITOR_DATAEDITOR_LIGHT_ALWAYSACTIVE_TOGGLE_LABEL;

            public string EDITOR_DATAEDITOR_FALLINGBLOCK_TITLE;
            public string EDITOR_DATAEDITOR_FALLINGBLOCK_DIRECTION_TITLE;

            public string EDITOR_DATAEDITOR_JUMPPAD_TITLE;
            public string EDITOR_DATAEDITOR_JUMPPAD_FORCE_SLIDER_LABEL;

            public string EDITOR_DATAEDITOR_THROWABLEITEM_TITLE;
            public string EDITOR_DATAEDITOR_THROWABLEITEM_TRANSFORMITEMSECTION_TITLE;
            public string EDITOR_DATAEDITOR_THROWABLEITEM_TRANSFORMINTO_TITLE;
            public string EDITOR_DATAEDITOR_THROWABLEITEM_REMOVEITEM_BUTTON_LABEL;

            public string EDITOR_DATAEDITOR_PIPE_TITLE;
            public string EDITOR_DATAEDITOR_PIPE_ONETIME_TOGGLE_LABEL;
            public string EDITOR_DATAEDITOR_PIPE_AUTOPIPE_TOGGLE_LABEL;
            public string EDITOR_DATAEDITOR_PIPE_FLASH_TOGGLE_LABEL;
            public string EDITOR_DATAEDITOR_PIPE_FLASHCOOLDOWN_SLIDER_LABEL;

            public string EDITOR_DATAEDITOR_FIRE_TITLE;
            public string EDITOR_DATAEDITOR_FIRE_CONTINUOUS_TOGGLE_LABEL;
            public string EDITOR_DATAEDITOR_FIRE_COOLDOWN_SLIDER_LABEL;
            public string EDITOR_DATAEDITOR_FIRE_AMOUNT_SLIDER_LABEL;

            public string EDITOR_DATAEDITOR_TOGGLEPLATFORM_TITLE;
            public string EDITOR_DATAEDITOR_TOGGLEPLATFORM_ACTIVE_TOGGLE_LABEL;
            public string EDITOR_DATAEDITOR_TOGGLEPLATFORM_ONCOLLISION_TOGGLE_LABEL;
            public string EDITOR_DATAEDITOR_TOGGLEPLATFORM_INVERTED_TOGGLE_LABEL;
            public string EDITOR_DATAEDITOR_TOGGLEPLATFORM_NEEDSGREEN_TOGGLE_LABEL;

            /// <summary>
            /// A block with only a TITLE field, like this one, still needs its key in every file,
            /// because there is no shared default title.
            /// </summary>
            public string EDITOR_DATAEDITOR_ZBLOCK_TITLE;

            public string EDITOR_DATAEDITOR_BUTTON_TITLE;
            public string EDITOR_DATAEDITOR_BUTTON_MOVEDIRECTION_TITLE;
            public string EDITOR_DATAEDITOR_BUTTON_CATACTIVATED_TITLE;
            public string EDITOR_DATAEDITOR_BUTTON_USETIMER_TITLE;
            public string EDITOR_DATAEDITOR_BUTTON_TIMER_SLIDER_LABEL;
            public string EDITOR_DATAEDITOR_BUTTON_CONNECTTOITEM_BUTTON_LABEL;
            public string EDITOR_DATAEDITOR_BUTTON_DISCONNECTITEM_BUTTON_LABEL;
            public string EDITOR_DATAEDITOR_BUTTON_TOAST_CONNECTTOITEMSTART;
            public string EDITOR_DATAEDITOR_BUTTON_TOAST_CONNECTTOITEMEND;
            public string EDITOR_DATAEDITOR_BUTTON_TOAST_CONNECTTOITEMFAIL;
            public string EDITOR_DATAEDITOR_BUTTON_TOAST_DISCONNECTITEM;

            public string EDITOR_DATAEDITOR_HIDDENPLATFORM_TITLE;
            public string EDITOR_DATAEDITOR_HIDDENPLATFORM_HIDDEN_TOGGLE_LABEL;

            public string EDITOR_DATAEDITOR_LIGHTCRATE_TITLE;
            public string EDITOR_DATAEDITOR_LIGHTCRATE_EXPLODE_TOGGLE_LABEL;
            public string EDITOR_DATAEDITOR_LIGHTCRATE_BEAMS_TOGGLE_LABEL;
            public string EDITOR_DATAEDITOR_LIGHTCRATE_HURTPLAYER_TOGGLE_LABEL;
            public string EDITOR_DATAEDITOR_LIGHTCRATE_STAY_TOGGLE_LABEL;

            public string EDITOR_DATAEDITOR_WATERSHAPE_TITLE;
            public string EDITOR_DATAEDITOR_WATERSHAPE_MOVEICE_TOGGLE_LABEL;
            public string EDITOR_DATAEDITOR_WATERSHAPE_MOVEDIRECTION_SLIDER_LABEL;
            public string EDITOR_DATAEDITOR_WATERSHAPE_MOVESPEED_SLIDER_LABEL;

            public string EDITOR_DATAEDITOR_BEAMEMITTER_TITLE;

            public string EDITOR_DATAEDITOR_HOOKSHOTWALL_TITLE;

            public string EDITOR_DATAEDITOR_HOOKSHOTLINE_TITLE;
            public string EDITOR_DATAEDITOR_HOOKSHOTLINE_TYPE_TITLE;
            public string EDITOR_DATAEDITOR_HOOKSHOTLINE_TYPE_DROPDOWN_HOOKSHOTBLOCK;
            public string EDITOR_DATAEDITOR_HOOKSHOTLINE_TYPE_DROPDOWN_LARGEHOOKSHOTBLOCK;
            public string EDITOR_DATAEDITOR_HOOKSHOTLINE_RETURN_TOGGLE_LABEL;

            public string EDITOR_DATAEDITOR_ITEMORBIT_TITLE;
            public string EDITOR_DATAEDITOR_ITEMORBIT_LOCKORBITINGITEMROTATION_TOGGLE_LABEL;

            /// <summary>
            /// Several fields in this block share long prefixes. A one-character typo in a key
            /// still parses and simply leaves the matching field null, so a null value after
            /// loading is how such a mismatch shows up.
            /// </summary>
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_PROPHET_TITLE;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_PROPHET_REMOVEPLAYERCONTROL_TOGGLE_LABEL;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_PROPHET_COMPANIONACTIVATED_TOGGLE_LABEL;

            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_PROPHECY_STARTNEXTAUTOMATICALLY_TOGGLE_LABEL;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_PROPHECY_RUNPARALLEL_TOGGLE_LABEL;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_PROPHECY_DURATION_SLIDER_LABEL;

            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_TALKPROPHECY_TITLE;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_TALKPROPHECY_DIALOGUE_INPUTFIELD_PLACEHOLDER;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_TALKPROPHECY_ENDWAIT_SLIDER_LABEL;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_TALKPROPHECY_PLAYERSKIPPABLE_TOGGLE_LABEL;

            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_MOVEPROPHECY_TITLE;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_WAITPROPHECY_TITLE;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_THEMEPROPHECY_TITLE;

            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_EMOTEPROPHECY_TITLE;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_EMOTEPROPHECY_EMOTE_TITLE;
            /// <summary>
            /// These dropdown options are individual fields, not an array, so UILang itself keeps
            /// no order among them.
            /// </summary>
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_EMOTEPROPHECY_EMOTE_DROPDOWN_NOTHING;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_EMOTEPROPHECY_EMOTE_DROPDOWN_EXCLAMATIONPOINT;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_EMOTEPROPHECY_EMOTE_DROPDOWN_QUESTIONMARK;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_EMOTEPROPHECY_EMOTE_DROPDOWN_THREEDOTS;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_EMOTEPROPHECY_EMOTE_DROPDOWN_DOTTEDQUESTION;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_EMOTEPROPHECY_EMOTE_DROPDOWN_HEART;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_EMOTEPROPHECY_EMOTE_DROPDOWN_ARROWUP;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_EMOTEPROPHECY_EMOTE_DROPDOWN_ARROWDOWN;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_EMOTEPROPHECY_EMOTE_DROPDOWN_ARROWLEFT;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_EMOTEPROPHECY_EMOTE_DROPDOWN_ARROWRIGHT;

            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_EFFECTPROPHECY_TITLE;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_EFFECTPROPHECY_EFFECT_TITLE;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_EFFECTPROPHECY_EFFECT_DROPDOWN_NOTHING;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_EFFECTPROPHECY_EFFECT_DROPDOWN_GLITCH;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_EFFECTPROPHECY_EFFECT_DROPDOWN_VIGNETTE;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_EFFECTPROPHECY_EFFECT_DROPDOWN_FADETOWHITE;

            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_MUSICPROPHECY_TITLE;

            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_FACEPROPHECY_TITLE;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_FACEPROPHECY_FACE_TITLE;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_FACEPROPHECY_FACE_DROPDOWN_DEFAULT;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_FACEPROPHECY_FACE_DROPDOWN_HURT;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_FACEPROPHECY_FACE_DROPDOWN_TWOHEALTHLEFT;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_FACEPROPHECY_FACE_DROPDOWN_ONEHEALTHLEFT;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_FACEPROPHECY_FACE_DROPDOWN_DEAD;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_FACEPROPHECY_FACE_DROPDOWN_BLURRED;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_FACEPROPHECY_FACE_DROPDOWN_BLANK;

            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_BUTTONPROPHECY_TITLE;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_BUTTONPROPHECY_BUTTON_CONNECTTOBUTTON_LABEL;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_BUTTONPROPHECY_BUTTON_TOAST_CONNECTTOBUTTONSTART;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_BUTTONPROPHECY_BUTTON_TOAST_CONNECTTOBUTTONEND;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_BUTTONPROPHECY_BUTTON_DISCONNECTBUTTON_LABEL;
            public string EDITOR_DATAEDITOR_PROPHECYSYSTEM_BUTTONPROPHECY_BUTTON_TOAST_DISCONNECTBUTTON;

            public string EDITOR_DATAEDITOR_VIEWPORTHINT_TITLE;
            public string EDITOR_DATAEDITOR_VIEWPORTHINT_ALWAYSSHOW_TOGGLE_LABEL;
            public string EDITOR_DATAEDITOR_VIEWPORTHINT_USESTATICPOINT_TOGGLE_LABEL;
            public string EDITOR_DATAEDITOR_VIEWPORTHINT_CONNECTITEM_BUTTON_LABEL;
            public string EDITOR_DATAEDITOR_VIEWPORTHINT_DISCONNECTITEM_BUTTON_LABEL;

            public string EDITOR_DATAEDITOR_TUTORIALSHAPE_TITLE;

            public string EDITOR_DATAEDITOR_TUTORIALSHAPE_ADDACTION_BUTTON_LABEL;
            public string EDITOR_DATAEDITOR_TUTORIALSHAPE_FOLLOWPLAYER_TOGGLE_LABEL;
            public string EDITOR_DATAEDITOR_TUTORIALSHAPE_COMPANIONONLY_TOGGLE_LABEL;

            public string EDITOR_DATAEDITOR_TUTORIALACTION_TITLE;

            public string EDITOR_DATAEDITOR_TUTORIALACTION_CATACTION_TITLE;
            public string EDITOR_DATAEDITOR_TUTORIALACTION_CATACTION_DROPDOWN_MOVELEFT;
            public string EDITOR_DATAEDITOR_TUTORIALACTION_CATACTION_DROPDOWN_MOVERIGHT;
            public string EDITOR_DATAEDITOR_TUTORIALACTION_CATACTION_DROPDOWN_MOVEUP;
            public string EDITOR_DATAEDITOR_TUTORIALACTION_CATACTION_DROPDOWN_MOVEDOWN;
            public string EDITOR_DATAEDITOR_TUTORIALACTION_CATACTION_DROPDOWN_MOVEHORIZONTAL;
            public string EDITOR_DATAEDITOR_TUTORIALACTION_CATACTION_DROPDOWN_MOVEVERTICAL;
            public string EDITOR_DATAEDITOR_TUTORIALACTION_CATACTION_DROPDOWN_MOVEALL;
            public string EDITOR_DATAEDITOR_TUTORIALACTION_CATACTION_DROPDOWN_LIQUID;
            public string EDITOR_DATAEDITOR_TUTORIALACTION_CATACTION_DROPDOWN_JUMP;
            public string EDITOR_DATAEDITOR_TUTORIALACTION_CATACTION_DROPDOWN_ACTION;
            public string EDITOR_DATAEDITOR_TUTORIALACTION_CATACTION_DROPDOWN_SWITCHCHARACTER;
            public string EDITOR_DATAEDITOR_TUTORIALACTION_CATACTION_DROPDOWN_SWITCHTODEFAULT;
            public string EDITOR_DATAEDITOR_TUTORIALACTION_CATACTION_DROPDOWN_SWITCHTORED;
            public string EDITOR_DATAEDITOR_TUTORIALACTION_CATACTION_DROPDOWN_SWITCHTOGREEN;
            public string EDITOR_DATAEDITOR_TUTORIALACTION_CATACTION_DROPDOWN_SWITCHTOBLUE;

            public string EDITOR_DATAEDITOR_TUTORIALACTION_PLAYERACTION_TITLE;
            public string EDITOR_DATAEDITOR_TUTORIALACTION_PLAYERACTION_DROPDOWN_NONE;
            public string EDITOR_DATAEDITOR_TUTORIALACTION_PLAYERACTION_DROPDOWN_PRESS;
            public string EDITOR_DATAEDITOR_TUTORIALACTION_PLAYERACTION_DROPDOWN_HOLD;
            public string EDITOR_DATAEDITOR_TUTORIALACTION_PLAYERACTION_DROPDOWN_RELEASE;

            // Editor deletion confirmation modals
            public string EDITOR_DELETIONCONFIRMATION_WORLDPACK_TITLE;
            /// <summary>
            /// Each deletion prompt has its own title key and description key. The two are
            /// independent, so one can be present while the other is null.
            /// </summary>
            public string EDITOR_DELETIONCONFIRMATION_WORLDPACK_DESCRIPTION;

            public string EDITOR_DELETIONCONFIRMATION_WORLD_TITLE;
            public string EDITOR_DELETIONCONFIRMATION_WORLD_DESCRIPTION;

            public string EDITOR_DELETIONCONFIRMATION_ROOM_TITLE;
            public string EDITOR_DELETIONCONFIRMATION_ROOM_DESCRIPTION;

            // Rename
            public string EDITOR_RENAMENOTICE_TITLE;
            public string EDITOR_RENAMENOTICE_WORLDPACK_DESCRIPTION;
            public string EDITOR_RENAMENOTICE_WORLD_DESCRIPTION;
            public string EDITOR_RENAMENOTICE_ROOM_DESCRIPTION;

            // Editor Guide
            public string EDITOR_GUIDE_TITLE;
            /// <summary>
            /// The _MOBILE variants sit next to their plain forms as separate keys, and neither
            /// falls back to the other when one is missing.
            /// </summary>
            public string EDITOR_GUIDE_BASICCONTROLS_TITLE;
            public string EDITOR_GUIDE_BASICCONTROLS_LOCKTOGRID;
            public string EDITOR_GUIDE_BASICCONTROLS_DISABLESNAPPING;
            public string EDITOR_GUIDE_BASICCONTROLS_MOBILE_MODESELECT;
            public string EDITOR_GUIDE_BASICCONTROLS_MOBILE_CREATEMODE;
            public string EDITOR_GUIDE_BASICCONTROLS_MOBILE_DELETEMODE;
            public string EDITOR_GUIDE_BASICCONTROLS_MOBILE_DUPLICATEMODE;

            public string EDITOR_GUIDE_SHAPES_TITLE;
            public string EDITOR_GUIDE_SHAPES_DESCRIPTION;
            public string EDITOR_GUIDE_SHAPES_DESCRIPTION_MOBILE;
            public string EDITOR_GUIDE_SHAPES_ADDNEWPOINT;
            public string EDITOR_GUIDE_SHAPES_ADDNEWPOINT_MOBILE;
            public string EDITOR_GUIDE_SHAPES_REMOVEPOINT;
            public string EDITOR_GUIDE_SHAPES_REMOVEPOINT_MOBILE;
            public string EDITOR_GUIDE_SHAPES_DRAGTOMOVE;
            public string EDITOR_GUIDE_SHAPES_CURVE;
            public string EDITOR_GUIDE_SHAPES_CURVE_MOBILE;

            public string EDITOR_GUIDE_EDITING_TITLE;
            public string EDITOR_GUIDE_EDITING_NOTICE;
            public string EDITOR_GUIDE_EDITING_EDITSTART;
            public string EDITOR_GUIDE_EDITING_EDITSTART_MOBILE;
            public string EDITOR_GUIDE_EDITING_EDITSTOP;
            public string EDITOR_GUIDE_EDITING_EDITSTOP_MOBILE;

            public string EDITOR_GUIDE_PROPHET_TITLE;

            public string EDITOR_GUIDE_DRAGONTOP_TITLE;
            public string EDITOR_GUIDE_DRAGONTOP_GETITEM;
            public string EDITOR_GUIDE_DRAGONTOP_DRAGITEMONTOP;

            public string EDITOR_GUIDE_BUTTON_TITLE;
            public string EDITOR_GUIDE_BUTTON_CONNECT;
            public string EDITOR_GUIDE_BUTTON_SELECT;
            public string EDITOR_GUIDE_BUTTON_ADJUST;

            public string EDITOR_GUIDE_DOCK_TITLE;
            public string EDITOR_GUIDE_DOCK_ITEMSELECTORS;
            public string EDITOR_GUIDE_DOCK_MOREITEMS;

            public string EDITOR_GUIDE_LOADSCREEN_TITLE;
            public string EDITOR_GUIDE_LOADSCREEN_STARTINGROOMTOGGLE;

            // Level Select Screen headers
            public string LEVELSELECT_WORLD1_TITLE;
            /// <summary>
            /// World titles run from WORLD1 to WORLD12 and room buttons from ROOM1 to ROOM10, each
            /// a fixed field. A world or room number beyond these has no string to read.
            /// </summary>
            public string LEVELSELECT_WORLD2_TITLE;
            public string LEVELSELECT_WORLD3_TITLE;
            public string LEVELSELECT_WORLD4_TITLE;
            public string LEVELSELECT_WORLD5_TITLE;
            public string LEVELSELECT_WORLD6_TITLE;
            public string LEVELSELECT_WORLD7_TITLE;
            public string LEVELSELECT_WORLD8_TITLE;
            public string LEVELSELECT_WORLD9_TITLE;
            public string LEVELSELECT_WORLD10_TITLE;
            public string LEVELSELECT_WORLD11_TITLE;
            public string LEVELSELECT_WORLD12_TITLE;

            public string LEVELSELECT_BUTTON_ROOM1;
            public string LEVELSELECT_BUTTON_ROOM2;
            public string LEVELSELECT_BUTTON_ROOM3;
            public string LEVELSELECT_BUTTON_ROOM4;
            public string LEVELSELECT_BUTTON_ROOM5;
            public string LEVELSELECT_BUTTON_ROOM6;
            public string LEVELSELECT_BUTTON_ROOM7;
            public string LEVELSELECT_BUTTON_ROOM8;
            public string LEVELSELECT_BUTTON_ROOM9;
            public string LEVELSELECT_BUTTON_ROOM10;

            // PAUSE SCREEN --------------------------
            public string PAUSESCREEN_TITLE;
            public string PAUSESCREEN_BUTTON_RESUME;
            public string PAUSESCREEN_BUTTON_RESTART;
            public string PAUSESCREEN_BUTTON_EXIT;
            public string PAUSESCREEN_BUTTON_HISTORY;
            public string PAUSESCREEN_BUTTON_RESTARTSPEEDRUN;

            // TEXT HISTORY BOARD --------------------------
            public string TEXTHISTORY_TITLE;
            public string TEXTHISTORY_NOHISTORY;

            /// <summary>
            /// Content for the end-of-community pack screen.
            /// </summary>
            public string COMMUNITYPACKCOMPLETESCREEN_TITLE;
            /// <summary>
            /// The XML summary above applies only to COMMUNITYPACKCOMPLETESCREEN_TITLE, the
            /// declaration it sits on. These two continue strings have no doc comment of their own.
            /// </summary>
            public string COMMUNITYPACKCOMPLETESCREEN_CONTINUE_PC;
            public string COMMUNITYPACKCOMPLETESCREEN_CONTINUE_MOBILE;

            // Speedrun Complete Screen
            public string SPEEDRUNCOMPLETE_TITLE;
            public string SPEEDRUNCOMPLETE_NEWRECORD;
            public string SPEEDRUNCOMPLETE_TOTAL;

            // Touch controls v2 -> v3 migration
            public String TOUCHCONTROLS_MIGRATETONEW_TITLE;
            /// <summary>
            /// Declared with String like the generic fields at the top. This has no effect on how
            /// JsonUtility fills them.
            /// </summary>
            public String TOUCHCONTROLS_MIGRATETONEW_DESCRIPTION;

            // Challenge menu names!
            public string CHALLENGE_OFFICIAL_WORLD1_TITLE;
            /// <summary>
            /// Challenge entries come in TITLE and DESCRIPTION pairs for WORLD1 to WORLD12, 24
            /// fields in all. Like every field here, each needs its exact key name in the file.
            /// </summary>
            public string CHALLENGE_OFFICIAL_WORLD1_DESCRIPTION;
            public string CHALLENGE_OFFICIAL_WORLD2_TITLE;
            public string CHALLENGE_OFFICIAL_WORLD2_DESCRIPTION;
            public string CHALLENGE_OFFICIAL_WORLD3_TITLE;
            public string CHALLENGE_OFFICIAL_WORLD3_DESCRIPTION;
            public string CHALLENGE_OFFICIAL_WORLD4_TITLE;
            public string CHALLENGE_OFFICIAL_WORLD4_DESCRIPTION;
            public string CHALLENGE_OFFICIAL_WORLD5_TITLE;
            public string CHALLENGE_OFFICIAL_WORLD5_DESCRIPTION;
            public string CHALLENGE_OFFICIAL_WORLD6_TITLE;
            public string CHALLENGE_OFFICIAL_WORLD6_DESCRIPTION;
            public string CHALLENGE_OFFICIAL_WORLD7_TITLE;
            public string CHALLENGE_OFFICIAL_WORLD7_DESCRIPTION;
            public string CHALLENGE_OFFICIAL_WORLD8_TITLE;
            public string CHALLENGE_OFFICIAL_WORLD8_DESCRIPTION;
            public string CHALLENGE_OFFICIAL_WORLD9_TITLE;
            public string CHALLENGE_OFFICIAL_WORLD9_DESCRIPTION;
            public string CHALLENGE_OFFICIAL_WORLD10_TITLE;
            public string CHALLENGE_OFFICIAL_WORLD10_DESCRIPTION;
            public string CHALLENGE_OFFICIAL_WORLD11_TITLE;
            public string CHALLENGE_OFFICIAL_WORLD11_DESCRIPTION;
            /// <summary>
            /// The endregion directive below only folds this block in editors. It changes neither
            /// the struct nor which fields JsonUtility fills.
            /// </summary>
            public string CHALLENGE_OFFICIAL_WORLD12_TITLE;
            public string CHALLENGE_OFFICIAL_WORLD12_DESCRIPTION;
            #endregion
        }
    }
}
