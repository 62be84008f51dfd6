/*
 * Shows input-prompt canvases above the player when the cat, the companion, an ice block or a
 * boiler or pipe carrying the player overlaps this item's trigger, and fades them out when that
 * collider leaves. Entry runs ShowTutorial, which builds one canvas per stored TutorialAction via
 * GenerateTutorial, stacks them 2.5 units apart and fades them in; exit runs DestroyTutorial,
 * which waits, fades and destroys them. The two fades cancel each other through StopAllCoroutines,
 * and the triggered flag pairs each show with one hide. Actions exist as TutorialAction components
 * while running and as JSON strings in actionStrings for saving, and map-save, item-change and
 * map-load events keep the two in step.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using Rewired;

namespace TutorialSystem
{
    /// <summary>
    /// Listed in the data editor under the given localization key; the two toggles and the button
    /// below are the fields it exposes there.
    /// </summary>
    [DataEditorComponent("EDITOR_DATAEDITOR_TUTORIALSHAPE_TITLE")]
    public class TutorialShape : MonoBehaviour
    {
        /// <summary>
        /// True from the moment a tutorial is shown until a matching collider leaves. Enter and
        /// Stay return early while it is set, and Exit returns early while it is clear.
        /// </summary>
        bool triggered = false;
        /// <summary>
        /// Set once the action components have been built from actionStrings. Start and both
        /// map-load events call ConvertStringListToActions with no override, so only the first of
        /// them adds components.
        /// </summary>
        bool actionsAdded = false;

        /// <summary>
        /// Canvases currently spawned, in stacking order: the canvas at index i sits 3 + 2.5·i
        /// units above its anchor, both at spawn and in LateUpdate.
        /// </summary>
        List<GameObject> tutorialCanvases = new List<GameObject>();
        /// <summary>
        /// Each fade step adds deltaTime × 4.5 to a timer that ends at 1, so one fade lasts about
        /// 0.22 s. Hiding waits one such span and then fades for another.
        /// </summary>
        float canvasFadeSpeed = 4.5f;

        /// <summary>
        /// When set, LateUpdate moves the canvases every frame to stay above the object that
        /// triggered them instead of leaving them where they spawned.
        /// </summary>
        [DataEditorToggle("EDITOR_DATAEDITOR_TUTORIALSHAPE_FOLLOWPLAYER_TOGGLE_LABEL")]
        public bool followPlayer;
        /// <summary>
        /// Set on every accepted OnTriggerEnter2D, whether or not followPlayer is on.
        /// transformToFollow is set only in OnTriggerStay2D and only when followPlayer is on. Both
        /// are cleared on exit.
        /// </summary>
        Cat.CatPartManager catToFollow;
        Transform transformToFollow;

        /// <summary>
        /// When set, OnTriggerEnter2D accepts only an object named "Companion", and OnTriggerStay2D
        /// ignores everything.
        /// </summary>
        [DataEditorToggle("EDITOR_DATAEDITOR_TUTORIALSHAPE_COMPANIONONLY_TOGGLE_LABEL")]
        public bool showOnlyForCompanion;

        /// <summary>
        /// Each instance needs an Image and a Text in its children for the glyph and label code.
        /// The switch-character cases also need a TutorialCanvasVisual on its root.
        /// </summary>
        [SerializeField] GameObject tutorialCanvasPrefab;

        // We need to serialize the actions string before the actions themselves for proper serialization.
        [SerializeField]
        List<string> actionStrings = new List<string>();
        /// <summary>
        /// TutorialAction components on this GameObject, in display order. GenerateTutorial casts
        /// each entry to TutorialAction, so only that type belongs here.
        /// </summary>
        List<MonoBehaviour> actions = new List<MonoBehaviour>();

        /// <summary>
        /// Subscribes to the item and map events first, then builds the action components from
        /// whatever strings were deserialized into actionStrings.
        /// </summary>
        private void Start()
        {
            // Both an item data change and a pending map save re-serialize the live components, so
            // actionStrings holds the current edits before it is written.
            GetComponent<PolyMap.Item>().ItemDataChangedAction += ConvertActionsToStringList;
            PolyMap.MapManager.PolyMapAboutToBeSavedAction += ConvertActionsToStringList;
            PolyMap.MapManager.PolyMapLoadedAction += OnMapLoaded;
            PolyMap.MapManager.PolyMapLoadedToEditorAction += OnMapLoaded;
            ConvertStringListToActions(false);
        }

        /// <summary>
        /// The MapManager events are static and keep a reference to this component until it
        /// unsubscribes here.
        /// </summary>
        private void OnDestroy()
        {
            GetComponent<PolyMap.Item>().ItemDataChangedAction -= ConvertActionsToStringList;
            PolyMap.MapManager.PolyMapAboutToBeSavedAction -= ConvertActionsToStringList;
            PolyMap.MapManager.PolyMapLoadedAction -= OnMapLoaded;
            PolyMap.MapManager.PolyMapLoadedToEditorAction -= OnMapLoaded;

            // The canvases are children of this transform, so Unity destroys them along with it.
            // Stopping the coroutines keeps any fade from touching them mid-teardown.
            StopAllCoroutines();
        }

        /// <summary>
        /// Discards the map name. Because actionsAdded is already set once Start has run, this
        /// rebuilds nothing after the first build.
        /// </summary>
        void OnMapLoaded(string _)
        {
            ConvertStringListToActions(false);
        }

        /// <summary>
        /// Runs after all Update calls, so the canvases use the target's final position for the
        /// frame. For example, the third canvas (i = 2) is placed 3 + 5 = 8 units above the cat's
        /// centre.
        /// </summary>
        void LateUpdate()
        {
            if (followPlayer)
            {
                // Move with the player when the triggering happened.
                if (catToFollow || transformToFollow)
                {
                    // If both targets were set, the transformToFollow assignment runs second and
                    // wins.
                    for (int i = 0; i < tutorialCanvases.Count; i++)
                    {
                        GameObject c = tutorialCanvases[i];

                        if (catToFollow)
                        {
                            c.transform.position = catToFollow.GetCatCenter() + new Vector3(0, 3f + (i * 2.5f), 0);
                        }

                        if (transformToFollow)
                        {
                            c.transform.position = transformToFollow.position + new Vector3(0, 3f + (i * 2.5f), 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Accepts three kinds of collider: an object named "Companion" that is not tagged Player,
        /// an object tagged Player and named "Cat Part 0", or any object named "Cat Ice
        /// Block(Clone)". An object tagged Player and named "Companion" fails the second clause and
        /// is rejected.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D c)
        {
            if (triggered)
            {
                return;
            }

            if ((c.gameObject.tag != "Player" && c.gameObject.name != "Companion") ||
                (c.gameObject.tag == "Player" && c.gameObject.name != "Cat Part 0"))
            {
                if (c.gameObject.name != "Cat Ice Block(Clone)")
                {
                    return;
                }
            }

            // With the companion-only toggle on, the cat part and the ice block are turned away
            // here even though the filter above accepted them.
            if (c.gameObject.name != "Companion" && showOnlyForCompanion)
            {
                return;
            }

            // An ice block that carries a cat follows that cat. Every other accepted collider is
            // assumed to sit under a parent that holds the CatPartManager.
            if (c.gameObject.name == "Cat Ice Block(Clone)" && c.GetComponent<IceBlock>().cat)
            {
                catToFollow = c.GetComponent<IceBlock>().cat.GetComponent<Cat.CatPartManager>();
            } else
            {
                catToFollow = c.transform.parent.GetComponent<Cat.CatPartManager>();
            }
            // Called before triggered is set, because ShowTutorial itself returns early when
            // triggered is already true.
            ShowTutorial(c.transform.position);
            triggered = true;
        }

        /// <summary>
        /// Handles colliders that Enter rejects: a Boiler counts only while IsPlayerInside is true,
        /// so a boiler that was already overlapping is picked up on the frame the player gets in.
        /// </summary>
        private void OnTriggerStay2D(Collider2D c)
        {
            if (triggered)
            {
                return;
            }

            if (showOnlyForCompanion)
            {
                // Disabled so that we don't get tutorial popups on the transformation pipe
                return;
            }

            // && binds tighter than ||, so this reads as (boiler with player inside) or (pipe cat
            // representation and not companion-only). The second part is always true here, because
            // companion-only has already returned above.
            if (c.GetComponent<Boiler>() && c.GetComponent<Boiler>().IsPlayerInside || (c.gameObject.name == "Pipe Cat Representation(Clone)" && !showOnlyForCompanion))
            {
                if (followPlayer)
                {
                    // With followPlayer on, the canvases track the boiler or pipe object itself,
                    // since no cat is looked up on this path.
                    transformToFollow = c.transform;
                }

                ShowTutorial(c.transform.position);
                triggered = true;
            }
        }

        /// <summary>
        /// Accepts the same colliders as Enter and Stay together. No overlap count is kept, so the
        /// first accepted collider to leave hides the tutorial.
        /// </summary>
        private void OnTriggerExit2D(Collider2D c)
        {
            if (!triggered)
            {
                return;
            }

            // The empty branch lets boilers with the player inside and pipe representations fall
            // through to the hide code. Every other collider goes through the same filter as
            // Enter.
            if ((c.GetComponent<Boiler>() && c.GetComponent<Boiler>().IsPlayerInside) ||
                c.gameObject.name == "Pipe Cat Representation(Clone)")
            {
            } else
            if ((c.gameObject.tag != "Player" && c.gameObject.name != "Companion") ||
                (c.gameObject.tag == "Player" && c.gameObject.name != "Cat Part 0"))
            {
                if (c.gameObject.name != "Cat Ice Block(Clone)")
                {
                    return;
                }
            }

            // Clearing the targets stops LateUpdate from moving the canvases while they fade out,
            // and clearing triggered lets the next entry show the tutorial again.
            transformToFollow = null;
            catToFollow = null;
            DestroyTutorial();
            triggered = false;
        }

        // The tutorial can trigger from pretty different points, so we need to pass the position to the tutorial generation directly.
        void GenerateTutorial(Vector3 triggerHitPosition)
        {
            // Glyphs always come from Rewired player 0's bindings, whichever object set off the
            // trigger.
            Player player0 = ReInput.players.GetPlayer(0);

            Controller lastActiveController = player0.controllers.GetLastActiveController();
            // With no active controller yet, treat it as a joystick so the default glyphs are used.
            var c = new
            {
                type = lastActiveController != null ? lastActiveController.type : ControllerType.Joystick,
                hardwareTypeGuid = lastActiveController != null ? lastActiveController.hardwareTypeGuid : System.Guid.Empty
            };

            // Stays empty for keyboard and mouse. Only the joystick GetGlyph calls read it.
            string guidString = "";

            // ShowTutorial calls this only when the list is empty, so the started coroutine exits
            // on its first check, and ShowTutorial's StopAllCoroutines follows right after.
            DestroyTutorial();

            // we default to the Xbox One controller glyphs, even if there's no controller connected.
            if (c != null && c.type == ControllerType.Joystick)
            {
                // Uses the controller's own glyph set when TutorialGlyphs has one for its hardware
                // GUID. Otherwise it falls back to the first entry in the controllers list.
                if(TutorialGlyphs.DoGlyphsForGUIDExist(c.hardwareTypeGuid.ToString()))
                {
                    guidString = c.hardwareTypeGuid.ToString();
                }
                else
                {
                    Debug.Log(string.Format("[TutorialShape] Controller ({0}) not recognized. Showing Xbox One controller glyphs.", c.hardwareTypeGuid));
                    guidString = TutorialGlyphs.instance.controllers[0].guid;
                }
            }

            // The first canvas spawns 3 units above the trigger point, the same offset LateUpdate
            // uses for index 0.
            Vector3 spawnPosition = triggerHitPosition;
            spawnPosition.y += 3f;

            // loop through all actions, and show them pack to back.
            foreach (TutorialAction action in actions)
            {
                // Parented to this object, so unless followPlayer moves them, the canvases stay
                // put relative to the tutorial shape.
                GameObject tc = Instantiate(tutorialCanvasPrefab, spawnPosition, Quaternion.identity, this.transform);
                tutorialCanvases.Add(tc);

                // With a player action set, the label shows that enum value's name. Otherwise the
                // prefab's text is left unchanged.
                if (action.playerAction != PlayerAction.None)
                {
                    tc.GetComponentInChildren<Text>().text = action.playerAction.ToString();
                }

                ActionElementMap aemap_nullsafe = new ActionElementMap();           // used to avoid having to constantly check for null during gamepad glyph generation below
                ActionElementMap aemap_axis_nullsafe  = new ActionElementMap(); 
                ActionElementMap aemap_button_nullsafe  = new ActionElementMap(); 

                List<ActionElementMap> aemaps_axis = new List<ActionElementMap>(); // needs to be separate lists for either list to fit GetAxisActionElementMapsWithAction - doesn't support "both"
                List<ActionElementMap> aemaps_button  = new List<ActionElementMap>(); // see above
                int elementID_NeededForGlyphDisplay  = -1;      // this number NEEDS to be assigned correctly to match the glyph sprite we're looking for. If it remains at -1 it'll cause weird associations when the glyph loading happens below!

                bool destroyGameObject = false;     // some actions only show through movement decorator visuals, so we destroy Text/Image game object for those to avoid "blank images" being displayed by accident

                // Each case looks up the Rewired action for the cat action and picks an element by
                // pole: negative for left and down, positive for everything else. Cases with no
                // match pass -1 to the glyph lookup.
                switch (action.catAction)
                {
                    // The button loop runs before the axis loop, and both can assign, so a
                    // negative-pole axis binding overrides a button binding for left.
                    case CatAction.MoveLeft:

                        player0.controllers.maps.GetAxisMapsWithAction(c.type, "Move Horizontal", true, aemaps_axis);
                        player0.controllers.maps.GetButtonMapsWithAction(c.type, "Move Horizontal", true, aemaps_button);

                        foreach (ActionElementMap ba in aemaps_button)
                        {
                            if (ba.axisContribution == Pole.Negative)
                            {
                                elementID_NeededForGlyphDisplay = ba.elementIdentifierId;
                                break;
                            }
                        }
                        foreach (ActionElementMap aemap in aemaps_axis)
                        {
                            if (aemap.axisContribution == Pole.Negative)
                            {
                                elementID_NeededForGlyphDisplay = aemap.elementIdentifierId;
                                break;
                            }
                        }


                        // For a joystick the glyph is looked up by hardware GUID and element id.
                        // For keyboard or mouse the same element id goes to the keyboard glyph
                        // table.
                        if (c.type == ControllerType.Joystick)
                        {
                            tc.GetComponentInChildren<Image>().sprite = TutorialGlyphs.GetGlyph(guidString, elementID_NeededForGlyphDisplay);
                        }
                        else
                        {
                            tc.GetComponentInChildren<Image>().sprite = TutorialGlyphs.GetKeyboardGlyph(elementID_NeededForGlyphDisplay);
                        }

                        break;
                    // For right, up and down the axis loop runs first, so a matching button
                    // binding is the one that ends up shown.
                    case CatAction.MoveRight:
                        player0.controllers.maps.GetAxisMapsWithAction(c.type, "Move Horizontal", true, aemaps_axis);
                        player0.controllers.maps.GetButtonMapsWithAction(c.type, "Move Horizontal", true, aemaps_button);

                        foreach (ActionElementMap aemap in aemaps_axis)
                        {
                            if (aemap.axisContribution == Pole.Positive)
                            {
                                elementID_NeededForGlyphDisplay = aemap.elementIdentifierId;
                                break;
                            }
                        }
                        foreach (ActionElementMap ba in aemaps_button)
                        {
                            if (ba.axisContribution == Pole.Positive)
                            {
                                elementID_NeededForGlyphDisplay = ba.elementIdentifierId;
                                break;
                            }
                        }

                        if (c.type == ControllerType.Joystick)
                        {
                            tc.GetComponentInChildren<Image>().sprite = TutorialGlyphs.GetGlyph(guidString, elementID_NeededForGlyphDisplay);
                        }
                        else
                        {
                            tc.GetComponentInChildren<Image>().sprite = TutorialGlyphs.GetKeyboardGlyph(elementID_NeededForGlyphDisplay);
                        }

                        break;
                    // Up takes the positive pole of "Move Vertical", with button bindings winning
                    // as for right.
                    case CatAction.MoveUp:
                        player0.controllers.maps.GetAxisMapsWithAction(c.type, "Move Vertical", true, aemaps_axis);
                        player0.controllers.maps.GetButtonMapsWithAction(c.type, "Move Vertical", true, aemaps_button);

                        foreach (ActionElementMap aemap in aemaps_axis)
                        {
                            if (aemap.axisContribution == Pole.Positive)
                            {
                                elementID_NeededForGlyphDisplay = aemap.elementIdentifierId;
                                break;
                            }
                        }
                        foreach (ActionElementMap ba in aemaps_button)
                        {
                            if (ba.axisContribution == Pole.Positive)
                            {
                                elementID_NeededForGlyphDisplay = ba.elementIdentifierId;
                                break;
                            }
                        }

                        if (c.type == ControllerType.Joystick)
                        {
                            tc.GetComponentInChildren<Image>().sprite = TutorialGlyphs.GetGlyph(guidString, elementID_NeededForGlyphDisplay);
                        }
                        else
                        {
                            tc.GetComponentInChildren<Image>().sprite = TutorialGlyphs.GetKeyboardGlyph(elementID_NeededForGlyphDisplay);
                        }

                        break;
                    // Down takes the negative pole of "Move Vertical", with button bindings
                    // winning.
                    case CatAction.MoveDown:
                        player0.controllers.maps.GetAxisMapsWithAction(c.type, "Move Vertical", true, aemaps_axis);
                        player0.controllers.maps.GetButtonMapsWithAction(c.type, "Move Vertical", true, aemaps_button);

                        foreach (ActionElementMap aemap in aemaps_axis)
                        {
                            if (aemap.axisContribution == Pole.Negative)
                            {
                                elementID_NeededForGlyphDisplay = aemap.elementIdentifierId;
                                break;
                            }
                        }
                        foreach (ActionElementMap ba in aemaps_button)
                        {
                            if (ba.axisContribution == Pole.Negative)
                            {
                                elementID_NeededForGlyphDisplay = ba.elementIdentifierId;
                                break;
                            }
                        }

                        if (c.type == ControllerType.Joystick)
                        {
                            tc.GetComponentInChildren<Image>().sprite = TutorialGlyphs.GetGlyph(guidString, elementID_NeededForGlyphDisplay);
                        }
                        else
                        {
                            tc.GetComponentInChildren<Image>().sprite = TutorialGlyphs.GetKeyboardGlyph(elementID_NeededForGlyphDisplay);
                        }

                        break;
                    // On keyboard, the canvas for the combined horizontal prompt is removed after
                    // the switch. On a joystick, the first axis binding is preferred over the
                    // first button binding.
                    case CatAction.MoveHorizontal:
                        if (c.type != ControllerType.Joystick)
                        {
                            destroyGameObject = true;
                            break;
                        }

                        aemap_axis_nullsafe = player0.controllers.maps.GetFirstAxisMapWithAction(c.type, "Move Horizontal", true);
                        aemap_button_nullsafe = player0.controllers.maps.GetFirstButtonMapWithAction(c.type, "Move Horizontal", true);

                        if (aemap_axis_nullsafe != null)
                        {
                            aemap_nullsafe = aemap_axis_nullsafe;
                        }
                        else if (aemap_button_nullsafe != null)
                        {
                            aemap_nullsafe = aemap_button_nullsafe;
                        }
                        else
                        {
                            // continue skips the removal check and the 2.5 advance, so this canvas
                            // stays in the list with the prefab's sprite and the next canvas
                            // spawns at the same height.
                            continue;
                        }

                        tc.GetComponentInChildren<Image>().sprite = TutorialGlyphs.GetGlyph(guidString, aemap_nullsafe.elementIdentifierId);
                        break;
                    // Same lookup as MoveHorizontal, but on "Move Vertical", and with the same
                    // keyboard removal and continue behaviour.
                    case CatAction.MoveVertical:
                        if (c.type != ControllerType.Joystick)
                        {
                            destroyGameObject = true;
                            break;
                        }

                        aemap_axis_nullsafe = player0.controllers.maps.GetFirstAxisMapWithAction(c.type, "Move Vertical", true);
                        aemap_button_nullsafe = player0.controllers.maps.GetFirstButtonMapWithAction(c.type, "Move Vertical", true);

                        if (aemap_axis_nullsafe != null)
                        {
                            aemap_nullsafe = aemap_axis_nullsafe;
                        }
                        else if (aemap_button_nullsafe != null)
                        {
                            aemap_nullsafe = aemap_button_nullsafe;
                        }
                        else
                        {
                            continue;
                        }

                        tc.GetComponentInChildren<Image>().sprite = TutorialGlyphs.GetGlyph(guidString, aemap_nullsafe.elementIdentifierId);
                        break;
                    case CatAction.MoveAll: // This one just gets the maps for horizontal because just in case the Horizontal/Vertical have two different buttons sprites bound to them
                        if (c.type != ControllerType.Joystick)
                        {
							destroyGameObject = true;
							break;
                        }

                        aemap_axis_nullsafe = player0.controllers.maps.GetFirstAxisMapWithAction(c.type, "Move Horizontal", true);
                        aemap_button_nullsafe = player0.controllers.maps.GetFirstButtonMapWithAction(c.type, "Move Horizontal", true);

                        if (aemap_axis_nullsafe != null)
                        {
                            aemap_nullsafe = aemap_axis_nullsafe;
                        }
                        else if (aemap_button_nullsafe != null)
                        {
                            aemap_nullsafe = aemap_button_nullsafe;
                        }
                        else
                        {
                            continue;
                        }

                        tc.GetComponentInChildren<Image>().sprite = TutorialGlyphs.GetGlyph(guidString, aemap_nullsafe.elementIdentifierId);
                        break;
                    // Here and for Jump, Action and the switch cases, the button loop runs first,
                    // so a positive-pole axis binding overrides a button binding.
                    case CatAction.Liquid:
                        player0.controllers.maps.GetAxisMapsWithAction(c.type, "Liquid", true, aemaps_axis);
                        player0.controllers.maps.GetButtonMapsWithAction(c.type, "Liquid", true, aemaps_button);

                        foreach (ActionElementMap ba in aemaps_button)
                        {
                            if (ba.axisContribution == Pole.Positive)
                            {
                                elementID_NeededForGlyphDisplay = ba.elementIdentifierId;
                                break;
                            }
                        }
                        foreach (ActionElementMap aemap in aemaps_axis)
                        {
                            if (aemap.axisContribution == Pole.Positive)
                            {
                                elementID_NeededForGlyphDisplay = aemap.elementIdentifierId;
                                break;
                            }
                        }

                        if (c.type == ControllerType.Joystick)
                        {
                            tc.GetComponentInChildren<Image>().sprite = TutorialGlyphs.GetGlyph(guidString, elementID_NeededForGlyphDisplay);
                        }
                        else
                        {
                            tc.GetComponentInChildren<Image>().sprite = TutorialGlyphs.GetKeyboardGlyph(elementID_NeededForGlyphDisplay);
                        }

                        break;
                    case CatAction.Jump:
                        player0.controllers.maps.GetAxisMapsWithAction(c.type, "Jump", true, aemaps_axis);
                        player0.controllers.maps.GetButtonMapsWithAction(c.type, "Jump", true, aemaps_button);

                        foreach (ActionElementMap ba in aemaps_button)
                        {
                            if (ba.axisContribution == Pole.Positive)
                            {
                                elementID_NeededForGlyphDisplay = ba.elementIdentifierId;
                                break;
                            }
                        }
                        foreach (ActionElementMap aemap in aemaps_axis)
                        {
                            if (aemap.axisContribution == Pole.Positive)
                            {
                                elementID_NeededForGlyphDisplay = aemap.elementIdentifierId;
                                break;
                            }
                        }

                        if (c.type == ControllerType.Joystick)
                        {
                            tc.GetComponentInChildren<Image>().sprite = TutorialGlyphs.GetGlyph(guidString, elementID_NeededForGlyphDisplay);
                        }
                        else
                        {
                            tc.GetComponentInChildren<Image>().sprite = TutorialGlyphs.GetKeyboardGlyph(elementID_NeededForGlyphDisplay);
                        }

                        break;
                    // Both cat actions read the glyph from the "Action" binding.
                    case CatAction.Action:
                    case CatAction.SwitchCharacter:
                        player0.controllers.maps.GetAxisMapsWithAction(c.type, "Action", true, aemaps_axis);
                        player0.controllers.maps.GetButtonMapsWithAction(c.type, "Action", true, aemaps_button);

                        foreach (ActionElementMap ba in aemaps_button)
                        {
                            if (ba.axisContribution == Pole.Positive)
                            {
                                elementID_NeededForGlyphDisplay = ba.elementIdentifierId;
                                break;
                            }
                        }
                        foreach (ActionElementMap aemap in aemaps_axis)
                        {
                            if (aemap.axisContribution == Pole.Positive)
                            {
                                elementID_NeededForGlyphDisplay = aemap.elementIdentifierId;
                                break;
                            }
                        }

                        if (c.type == ControllerType.Joystick)
                        {
                            tc.GetComponentInChildren<Image>().sprite = TutorialGlyphs.GetGlyph(guidString, elementID_NeededForGlyphDisplay);
                        }
                        else
                        {
                            tc.GetComponentInChildren<Image>().sprite = TutorialGlyphs.GetKeyboardGlyph(elementID_NeededForGlyphDisplay);
                        }

                        break;
                    // On a joystick, each switch target also gets a direction on the canvas
                    // visual: Lumi up, Red left, Green down, Blue right. Keyboard shows only the
                    // key glyph.
                    case CatAction.SwitchCharacterLumi:
                        player0.controllers.maps.GetAxisMapsWithAction(c.type, "Switch To Default", true, aemaps_axis);
                        player0.controllers.maps.GetButtonMapsWithAction(c.type, "Switch To Default", true, aemaps_button);

                        foreach (ActionElementMap ba in aemaps_button)
                        {
                            if (ba.axisContribution == Pole.Positive)
                            {
                                elementID_NeededForGlyphDisplay = ba.elementIdentifierId;
                                break;
                            }
                        }
                        foreach (ActionElementMap aemap in aemaps_axis)
                        {
                            if (aemap.axisContribution == Pole.Positive)
                            {
                                elementID_NeededForGlyphDisplay = aemap.elementIdentifierId;
                                break;
                            }
                        }

                        // Adjust tutorial shape visualization when using a controller since the directional decorator is used because dedicated buttons on the gamepad
                        if (c.type == ControllerType.Joystick)
                        {
                            tc.GetComponentInChildren<Image>().sprite = TutorialGlyphs.GetGlyph(guidString, elementID_NeededForGlyphDisplay);
                            tc.GetComponent<TutorialCanvasVisual>().SetTutorialVisualMovement(TutorialCanvasVisual.TutorialVisualMovement.Up);
                        }
                        else
                        {
                            tc.GetComponentInChildren<Image>().sprite = TutorialGlyphs.GetKeyboardGlyph(elementID_NeededForGlyphDisplay);
                        }

                        break;
                    case CatAction.SwitchCharacterRed:
                        player0.controllers.maps.GetAxisMapsWithAction(c.type, "Switch To Red", true, aemaps_axis);
                        player0.controllers.maps.GetButtonMapsWithAction(c.type, "Switch To Red", true, aemaps_button);

                        foreach (ActionElementMap ba in aemaps_button)
                        {
                            if (ba.axisContribution == Pole.Positive)
                            {
                                elementID_NeededForGlyphDisplay = ba.elementIdentifierId;
                                break;
                            }
                        }
                        foreach (ActionElementMap aemap in aemaps_axis)
                        {
                            if (aemap.axisContribution == Pole.Positive)
                            {
                                elementID_NeededForGlyphDisplay = aemap.elementIdentifierId;
                                break;
                            }
                        }

                        // Adjust tutorial shape visualization when using a controller since the directional decorator is used because dedicated buttons on the gamepad
                        if (c.type == ControllerType.Joystick)
                        {
                            tc.GetComponentInChildren<Image>().sprite = TutorialGlyphs.GetGlyph(guidString, elementID_NeededForGlyphDisplay);
                            tc.GetComponent<TutorialCanvasVisual>().SetTutorialVisualMovement(TutorialCanvasVisual.TutorialVisualMovement.Left);
                        }
                        else
                        {
                            tc.GetComponentInChildren<Image>().sprite = TutorialGlyphs.GetKeyboardGlyph(elementID_NeededForGlyphDisplay);
                        }

                        break;
                    case CatAction.SwitchCharacterGreen:
                        player0.controllers.maps.GetAxisMapsWithAction(c.type, "Switch To Green", true, aemaps_axis);
                        player0.controllers.maps.GetButtonMapsWithAction(c.type, "Switch To Green", true, aemaps_button);

                        foreach (ActionElementMap ba in aemaps_button)
                        {
                            if (ba.axisContribution == Pole.Positive)
                            {
                                elementID_NeededForGlyphDisplay = ba.elementIdentifierId;
                                break;
                            }
                        }
                        foreach (ActionElementMap aemap in aemaps_axis)
                        {
                            if (aemap.axisContribution == Pole.Positive)
                            {
                                elementID_NeededForGlyphDisplay = aemap.elementIdentifierId;
                                break;
                            }
                        }

                        // Adjust tutorial shape visualization when using a controller since the directional decorator is used because dedicated buttons on the gamepad
                        if (c.type == ControllerType.Joystick)
                        {
                            tc.GetComponentInChildren<Image>().sprite = TutorialGlyphs.GetGlyph(guidString, elementID_NeededForGlyphDisplay);
                            tc.GetComponent<TutorialCanvasVisual>().SetTutorialVisualMovement(TutorialCanvasVisual.TutorialVisualMovement.Down);
                        }
                        else
                        {
                            tc.GetComponentInChildren<Image>().sprite = TutorialGlyphs.GetKeyboardGlyph(elementID_NeededForGlyphDisplay);
                        }

                        break;
                    case CatAction.SwitchCharacterBlue:
                        player0.controllers.maps.GetAxisMapsWithAction(c.type, "Switch To Blue", true, aemaps_axis);
                        player0.controllers.maps.GetButtonMapsWithAction(c.type, "Switch To Blue", true, aemaps_button);

                        foreach (ActionElementMap ba in aemaps_button)
                        {
                            if (ba.axisContribution == Pole.Positive)
                            {
                                elementID_NeededForGlyphDisplay = ba.elementIdentifierId;
                                break;
                            }
                        }
                        foreach (ActionElementMap aemap in aemaps_axis)
                        {
                            if (aemap.axisContribution == Pole.Positive)
                            {
                                elementID_NeededForGlyphDisplay = aemap.elementIdentifierId;
                                break;
                            }
                        }

                        // Adjust tutorial shape visualization when using a controller since the directional decorator is used because dedicated buttons on the gamepad
                        if (c.type == ControllerType.Joystick)
                        {
                            tc.GetComponentInChildren<Image>().sprite = TutorialGlyphs.GetGlyph(guidString, elementID_NeededForGlyphDisplay);
                            tc.GetComponent<TutorialCanvasVisual>().SetTutorialVisualMovement(TutorialCanvasVisual.TutorialVisualMovement.Right);
                        }
                        else
                        {
                            tc.GetComponentInChildren<Image>().sprite = TutorialGlyphs.GetKeyboardGlyph(elementID_NeededForGlyphDisplay);
                        }

                        break; 
                    // Other cat actions keep the prefab's sprite, and their canvas still takes a
                    // slot in the stack.
                    default:
                        break;
                }

                // A removed canvas doesn't advance spawnPosition, so the next action takes its
                // slot and the stack has no gap.
                if (destroyGameObject)
                {
                    tutorialCanvases.Remove(tc);
                    Destroy(tc);
                }
                else
                {
                    // This 2.5 step matches the per-index spacing in LateUpdate, so following the
                    // player doesn't rearrange the stack.
                    spawnPosition.y += 2.5f;
                }
            }
        }

        /// <summary>
        /// Canvases are built only when none exist. If a fade-out is still running, the list isn't
        /// empty yet, so the same canvases are kept, and StopAllCoroutines cancels the pending
        /// destroy before they fade back in.
        /// </summary>
        void ShowTutorial(Vector3 position)
        {
            if (triggered)
            {
                return;
            }

            if (tutorialCanvases.Count == 0)
            {
                GenerateTutorial(position);
            }

            StopAllCoroutines();
            StartCoroutine(ShowTutorialCoroutine());
        }

        /// <summary>
        /// Fades every canvas from the first image's current colour to opaque white. On re-entry
        /// during a fade-out, it starts from that partly transparent colour.
        /// </summary>
        IEnumerator ShowTutorialCoroutine()
        {
            List<Image> images = new List<Image>();
            List<Text> texts = new List<Text>();

            foreach (GameObject c in tutorialCanvases)
            {
                images.Add(c.GetComponentInChildren<Image>());
                texts.Add(c.GetComponentInChildren<Text>());
            }

            // No canvases were created, for example when the action list is empty, so there is
            // nothing to fade.
            if (images.Count == 0) yield break;

            Color startColor = images[0].color;
            float timer = 0f;
            while (timer < 1)
            {
                for (int i = 0; i < images.Count; i++)
                {
                    // Skips canvases destroyed in the meantime. The text is read at the same
                    // index, so each canvas needs both components.
                    if (images[i])
                    {
                        images[i].color = Color.Lerp(startColor, Color.white, timer);
                        texts[i].color = Color.Lerp(startColor, Color.white, timer);
                    }
                }

                // The timer grows after each frame. At 60 fps that is about 0.0167 × 4.5 ≈ 0.075
                // per frame, so the fade takes about 14 frames.
                yield return new WaitForEndOfFrame();
                timer += Time.deltaTime * canvasFadeSpeed;
            }

            // The loop exits on a timer at or just past 1, after painting a value below it, so the
            // final colour is set here explicitly.
            for (int i = 0; i < images.Count; i++)
            {
                if (images[i])
                {
                    images[i].color = Color.white;
                    texts[i].color = Color.white;
                }
            }
        }

        /// <summary>
        /// Cancels any fade-in still running, so the two fades never fight over the same colours.
        /// </summary>
        void DestroyTutorial()
        {
            StopAllCoroutines();
            StartCoroutine(DestroyTutorialCoroutine());
        }

        /// <summary>
        /// Nothing was spawned, so there is nothing to fade or destroy.
        /// </summary>
        IEnumerator DestroyTutorialCoroutine()
        {
            if (tutorialCanvases.Count == 0) yield break;

            float timer = 0;
            // This first loop changes nothing visible. It only delays the fade by about 0.22 s,
            // and a re-entry during that span cancels the coroutine and keeps the canvases.
            while (timer < 1)
            {
                

                yield return new WaitForEndOfFrame();
                timer += Time.deltaTime * canvasFadeSpeed;
            }

            List<Image> images = new List<Image>();
            List<Text> texts = new List<Text>();

            // The images are gathered after the delay, so canvases destroyed during the wait are
            // skipped.
            foreach (GameObject c in tutorialCanvases)
            {
                if (c)
                {
                    images.Add(c.GetComponentInChildren<Image>());
                    texts.Add(c.GetComponentInChildren<Text>());
                }
            }

            if (images.Count == 0) yield break;

            // Fades from the first image's colour to fully transparent white, then snaps
            // everything to clear so no faint remnant stays.
            Color startColor = images[0].color;
            timer = 0f;
            while (timer < 1)
            {
                for (int i = 0; i < images.Count; i++)
                {
                    images[i].color = Color.Lerp(startColor, new Color(1, 1, 1, 0), timer);
                    texts[i].color = Color.Lerp(startColor, new Color(1, 1, 1, 0), timer);
                }

                yield return new WaitForEndOfFrame();
                timer += Time.deltaTime * canvasFadeSpeed;
            }

            for (int i = 0; i < images.Count; i++)
            {
                images[i].color = Color.clear;
                texts[i].color = Color.clear;
            }

            // Destroys every entry, including ones already gone, then empties the list so the next
            // ShowTutorial builds fresh canvases.
            for (int i = 0; i < tutorialCanvases.Count; i++)
            {
                Destroy(tutorialCanvases[i]);
            }

            tutorialCanvases.Clear();
        }

        /// <summary>
        /// Editor button. It adds a blank TutorialAction component and reopens the item in the data
        /// editor so it appears there. The strings are updated later by the item-change or save
        /// events.
        /// </summary>
        [DataEditorButton("EDITOR_DATAEDITOR_TUTORIALSHAPE_ADDACTION_BUTTON_LABEL")]
        public void AddAction()
        {
            actions.Add(gameObject.AddComponent<TutorialAction>());

            DataEditor.EditItem(GetComponent<PolyMap.Item>());
        }

        /// <summary>
        /// Moves an action by a signed offset. For example, index 0 with movement -1 targets -1 and
        /// is ignored, while index 2 with +1 in a list of four moves to 3.
        /// </summary>
        internal void MoveActionInList(MonoBehaviour action, int movement)
        {
            int index = actions.IndexOf(action);
            if (index == -1)
            {
                return;
            }

            if (index + movement < 0 || index + movement >= actions.Count)
            {
                return;
            }

            actions.RemoveAt(index);
            actions.Insert(index + movement, action);
            // The new order is serialized first, because every component is destroyed next and
            // rebuilt from these strings.
            ConvertActionsToStringList();

            // Each call removes index 0, so this loop always ends. Each call also starts its own
            // editor refresh.
            while (actions.Count > 0)
            {
                DeleteActionFromList(actions[0]);
            }

            // The override is required because actionsAdded is already set. The rebuild re-adds
            // the components in the new list order.
            ConvertStringListToActions(true);
            
            StartCoroutine(UpdateEditorVisualization());
        }

        /// <summary>
        /// Does nothing for an action that isn't in the list. Destroy takes effect at the end of
        /// the frame, not right away.
        /// </summary>
        internal void DeleteActionFromList(MonoBehaviour action, bool updateLists = false)
        {
            if (actions.IndexOf(action) == -1)
            {
                return;
            }

            actions.RemoveAt(actions.IndexOf(action));
            Destroy(action);

            // With updateLists set, the remaining actions are serialized and the list is rebuilt
            // from those strings with the override.
            if (updateLists)
            {
                ConvertActionsToStringList();
                ConvertStringListToActions(true);
            }

            StartCoroutine(UpdateEditorVisualization());
        }

        /// <summary>
        /// Closes the editor, waits until after the frame so deferred Destroy calls have taken
        /// effect, then opens the item again, so the editor shows the current components.
        /// </summary>
        IEnumerator UpdateEditorVisualization()
        {
            DataEditor.StopEditingItem(false);
            yield return new WaitForEndOfFrame();
            DataEditor.EditItem(GetComponent<PolyMap.Item>());
        }

        /// <summary>
        /// Writes one JSON string per action, in list order. Index i of actionStrings always
        /// corresponds to index i of actions.
        /// </summary>
        void ConvertActionsToStringList()
        {
            actionStrings.Clear();
            for (int i = 0; i < actions.Count; i++)
            {
                actionStrings.Add(JsonUtility.ToJson(actions[i]));
            }
        }

        /// <summary>
        /// Without the override this runs only once per component lifetime. Clearing the list then
        /// adds one new component per stored string, in string order.
        /// </summary>
        void ConvertStringListToActions(bool overrideAlreadyAddedCheck = false)
        {
            if (actionsAdded && !overrideAlreadyAddedCheck) return;

            actions.Clear();
            for (int i = 0; i < actionStrings.Count; i++)
            {
                actions.Add(gameObject.AddComponent<TutorialAction>());
                // FromJsonOverwrite fills the freshly added component in place, the JsonUtility
                // route for MonoBehaviour targets.
                JsonUtility.FromJsonOverwrite(actionStrings[i], actions[i]);
            }
            actionsAdded = true;
        }
    }
}
