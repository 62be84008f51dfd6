/*
 * Tracks the pointer once per frame and offers static helpers for items, meshes, components and
 * JSON text. Update reads touch 0 in touch modes and the mouse otherwise, then derives world
 * position, per-frame delta and held time. It also raycasts for colliders under the pointer and
 * caches the PointAdder, Point and Shape found there, but does nothing while ItemManager's cached
 * state is Play. LateUpdate stores this frame's position, press position, release time and focus
 * for the next Update to read. The scene instance set in Awake supplies the Inspector-filled ban
 * lists and item costs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PolyMap
{
    class PolyHelper : MonoBehaviour
    {
        /// <summary>
        /// None is -1, so Default is 0; any value but None counts as touch input, Delete and
        /// Duplicate included.
        /// </summary>
        public enum TouchControlMode
        {
            None = -1,
            Default,
            Delete,
            Duplicate,
        }       

        /// <summary>
        /// In touch modes this keeps its old value while no finger is down.
        /// </summary>
        public static Vector2 pointerPosition;
        /// <summary>
        /// Written in LateUpdate, so during Update it still holds the previous frame's position.
        /// </summary>
        private static Vector2 pointerPositionLastFrame;

        internal static Vector2 pointerPositionInWorldSpace;

        /// <summary>
        /// Mathf.Round sends halves to the even integer, so x 2.5 gives 2 and x 3.5 gives 4.
        /// </summary>
        internal static Vector2 roundedPointerPositionInWorldSpace;
        internal static Vector2 pointerDelta;

        internal static Vector2 pointerPositionLastPointerDown;
        /// <summary>
        /// Sums Time.deltaTime while pressed and resets to 0 on any frame without a press.
        /// </summary>
        internal static float pointerHeldDownDuration = 0;

        internal static float lastPointerUpTime = 0;

        internal static List<GameObject> gameObjectsInFrontOfPointer = new List<GameObject>();
        internal static PointAdder pointAdderInFrontOfPointer = null;
        internal static Point pointInFrontOfPointer = null;
        internal static Shape shapeInFrontOfPointer = null;

        /// <summary>
        /// Read only through BanLists, which needs the Awake-set instance.
        /// </summary>
        [SerializeField]
        private List<BanList> banLists = new List<BanList>();

        public static List<BanList> BanLists
        {
            get
            {
                return instance.banLists;
            }
        }

        [SerializeField]
        private List<ItemCost> itemCostList = new List<ItemCost>();

        internal static bool pointerDownThisFrame = false;

        /// <summary>
        /// Set in LateUpdate, so during the next Update it describes the previous frame.
        /// </summary>
        internal static bool applicationFocusedLastFrame = true;

        internal static TouchControlMode touchControlMode = TouchControlMode.None;

        internal static bool UsingTouchControls
        {
            get
            {
                return touchControlMode != TouchControlMode.None;
            }
        }

        public static Camera MainCamera { get; private set; }

        private static PolyHelper instance;

        void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Camera.main is cached once, so a camera swapped in later is not seen; mobile starts in
        /// Default touch mode and other platforms in None.
        /// </summary>
        void Start()
        {
            MainCamera = Camera.main;

            if (Application.isMobilePlatform)
            {
                touchControlMode = TouchControlMode.Default;
            }
            else
            {
                touchControlMode = TouchControlMode.None;
            }
        }


        void Update()
        {
            // In Play state no pointer field here is refreshed, but LateUpdate keeps writing its
            // own fields.
            if (ItemManager.cachedState == State.Play)
                return;

            // Position
            if (UsingTouchControls)
            {
                if (Input.touchCount > 0)
                {
                    pointerPosition = Input.GetTouch(0).position;
                }
            }
            else
            {
                pointerPosition = Input.mousePosition;
            }

            // Pointer down this frame
            pointerDownThisFrame = false;

            // Pointer down this frame (phase began)
            if (UsingTouchControls)
            {
                if (Input.touchCount > 0)
                {
                    if (Input.GetTouch(0).phase == TouchPhase.Began)
                        pointerDownThisFrame = true;
                }
            }
            // Ponter down this frame
            else if (Input.GetMouseButtonDown(0))
            {
                pointerDownThisFrame = true;
            }

            // This check and the next are exact opposites, so each frame either adds time or
            // resets it; three held frames of 0.02 s give 0.06.
            if ((UsingTouchControls && Input.touchCount > 0) || (!UsingTouchControls && Input.GetMouseButton(0)))
            {
                pointerHeldDownDuration += Time.deltaTime;
            }
            // If no input, zero out the pointer held down duration
            if ((UsingTouchControls && Input.touchCount == 0) || (!UsingTouchControls && !Input.GetMouseButton(0)))
            {
                pointerHeldDownDuration = 0;
            }

            if (UsingTouchControls)
            {
                if (Input.touchCount > 0)
                {
                    pointerPositionInWorldSpace = MainCamera.ScreenToWorldPoint(Input.GetTouch(0).position);
                }
            }
            else
            {
                pointerPositionInWorldSpace = MainCamera.ScreenToWorldPoint(Input.mousePosition);
            }

            roundedPointerPositionInWorldSpace = new Vector2(Mathf.Round(pointerPositionInWorldSpace.x), Mathf.Round(pointerPositionInWorldSpace.y));

            // Both positions go through the current camera, so camera motion cancels out and only
            // pointer motion counts, as previous minus current; last world x 2 and now x 5 gives
            // -3.
            pointerDelta = (Vector2)MainCamera.ScreenToWorldPoint(pointerPositionLastFrame) - pointerPositionInWorldSpace;

            // Figure out which gameobjects are in front of the mouse pointer
            gameObjectsInFrontOfPointer = GetGameObjectsInFrontOfPointer();

            // Each scan below overwrites its field on every match, so the last matching hit wins;
            // with no match the field stays null.
            pointAdderInFrontOfPointer = null;

            gameObjectsInFrontOfPointer.ForEach(delegate (GameObject pointAdder)
            {
                if (pointAdder.GetComponent<PointAdder>())
                {
                    pointAdderInFrontOfPointer = pointAdder.GetComponent<PointAdder>();
                }
            });

            pointInFrontOfPointer = null;

            gameObjectsInFrontOfPointer.ForEach(delegate (GameObject point)
            {
                if (point.GetComponent<Point>())
                {
                    pointInFrontOfPointer = point.GetComponent<Point>();
                }
            });

            shapeInFrontOfPointer = null;

            gameObjectsInFrontOfPointer.ForEach(delegate (GameObject shape)
            {
                if (shape.GetComponent<Shape>())
                {
                    shapeInFrontOfPointer = shape.GetComponent<Shape>();
                }
            });            
        }

        void LateUpdate()
        {
            if (UsingTouchControls)
            {
                if (Input.touchCount > 0)
                {
                    pointerPositionLastFrame = Input.GetTouch(0).position;
                }
            }
            else
            {
                pointerPositionLastFrame = Input.mousePosition;
            }

            // Either kind of press triggers this, but the position comes from the active mode's
            // source, so in touch mode a mouse press alone records nothing.
            if (Input.GetMouseButtonDown(0) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began))
            {
                if (UsingTouchControls)
                {
                    if (Input.touchCount > 0)
                    {
                        pointerPositionLastPointerDown = Input.GetTouch(0).position;
                    }
                }
                else
                {
                    pointerPositionLastPointerDown = Input.mousePosition;
                }
            }

            if (Input.GetMouseButtonUp(0) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended))
            {
                lastPointerUpTime = Time.time;
            }

            if (Application.isFocused)
            {
                applicationFocusedLastFrame = true;
            }
            else
            {
                applicationFocusedLastFrame = false;
            }
        }


        /// <summary>
        /// Returns the first entry with a matching ID, or 8 when none matches.
        /// </summary>
        internal static int GetCostOfItem(int itemID)
        {
            foreach(ItemCost itemCost in instance.itemCostList)
            {
                if(itemCost.itemID == itemID)
                {
                    return itemCost.cost;
                }
            }

            return 8;
        }

        // Combine meshes into one
        internal static Mesh GetCombinedMesh(Mesh[] meshes, Transform[] ownerTransforms, ref Mesh target)
        {
            // ownerTransforms must be at least as long as meshes; each mesh is baked with the
            // local-to-world matrix at its index.
            CombineInstance[] combine = new CombineInstance[meshes.Length];

            for (int i = 0; i < meshes.Length; i++)
            {
                combine[i].mesh = meshes[i];
                combine[i].transform = ownerTransforms[i].localToWorldMatrix;
            }

            Mesh combineMesh = null;

            // A live target is overwritten in place, otherwise a new Mesh is made. The ref is
            // never reassigned, so a new mesh reaches the caller only through the return value.
            if (target)
                combineMesh = target;
            else
                combineMesh = new Mesh();

            combineMesh.CombineMeshes(combine, true);

            return combineMesh;
        }

        internal static bool IsMouseOutsideWindow()
        {
            // Comparisons are strict, so a position exactly at Screen.width or Screen.height
            // counts as inside.
            if (Input.mousePosition.x < 0 || Input.mousePosition.x > Screen.width || Input.mousePosition.y < 0 || Input.mousePosition.y > Screen.height)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Null or destroyed entries are skipped. Turning off makes 3D rigidbodies kinematic and
        /// stops simulating 2D ones instead of disabling them.
        /// </summary>
        internal static void SetComponentListActiveStatus(List<Component> componentList, bool setTo)
        {
            foreach (Component component in componentList)
            {
                if (component)
                {
                    // Only Collider is matched with is; the later branches compare exact runtime
                    // types, so a subclass such as BoxCollider2D reaches the Behaviour fallback.
                    if (component is Collider)
                    {
                        (component as Collider).enabled = setTo;
                    }
                    else if (component.GetType() == typeof(Collider2D))
                    {
                        (component as Collider2D).enabled = setTo;
                    }
                    else if (component.GetType() == typeof(ParticleSystem))
                    {
                        // Turning on replays the system and its children only if it plays on
                        // awake; turning off stops emission and clears live particles, children
                        // included.
                        if (setTo)
                        {
                            // Restart particle system looping 
                            if ((component as ParticleSystem).main.playOnAwake)
                            {
                                (component as ParticleSystem).Play(true);
                            }
                        }

                        if (!setTo)
                        {
                            // Stop particle system looping 
                            (component as ParticleSystem).Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                        }
                    }
                    else if (component.GetType() == typeof(Renderer))
                    {
                        (component as Renderer).enabled = setTo;
                    }
                    else if (component.GetType() == typeof(Rigidbody))
                    {
                        (component as Rigidbody).isKinematic = !setTo;
                    }
                    else if (component.GetType() == typeof(Rigidbody2D))
                    {
                        (component as Rigidbody2D).simulated = setTo;
                    }
                    else if (component.GetType() == typeof(SpriteRenderer))
                    {
                        (component as SpriteRenderer).enabled = setTo;
                    }
                    else if (component.GetType() == typeof(LineRenderer))
                    {
                        (component as LineRenderer).enabled = setTo;
                    }
                    else if (component.GetType() == typeof(MeshRenderer))
                    {
                        (component as MeshRenderer).enabled = setTo;
                    }
                    else
                    {
                        // A component that is not a Behaviour makes the cast null; the exception
                        // is logged and the loop carries on.
                        try
                        {                            
                            (component as Behaviour).enabled = setTo;                            
                        }
                        catch(System.Exception e)
                        {
                            Debug.LogError($"[PolyMap] Could not set component ({component.GetType()}) active status. More info below.");
                            Debug.LogError(e);
                        }
                    }
                }
            }
        }


        private static List<GameObject> GetGameObjectsInFrontOfPointer()
        {
            List<GameObject> objectsUnderPointer = new List<GameObject>();
            // A zero direction tests only the point itself, returning the 2D colliders overlapping
            // it within the default raycast layers.
            RaycastHit2D[] hits2D = Physics2D.RaycastAll(pointerPositionInWorldSpace, new Vector2(0, 0), Mathf.Infinity);

            if (hits2D.Length != 0)
            {
                foreach (RaycastHit2D hit2d in hits2D)
                {
                    objectsUnderPointer.Add(hit2d.collider.gameObject);
                }
            }

            return objectsUnderPointer;
        }

        /// <summary>
        /// Returns the first cached hit whose Item is in checkList and not in ignoreList, or null.
        /// It reuses Update's hit list, so in Play state it sees the hits cached before Play began.
        /// </summary>
        internal static Item GetItemInFrontOfPointerAndInList(List<Item> checkList, List<Item> ignoreList = null)
        {
            // Go through game objects in front of mouse
            foreach (GameObject gameObject in gameObjectsInFrontOfPointer)
            {
                if (gameObject)
                {
                    // If we are interested in the shape
                    if (gameObject.GetComponent<Item>())
                    {
                        if(checkList.Contains(gameObject.GetComponent<Item>()))
                        {
                            if (ignoreList == null || (ignoreList != null && !ignoreList.Contains(gameObject.GetComponent<Item>())))
                            {
                                return gameObject.GetComponent<Item>();
                            }
                        }
                    }
                }
            }

            return null;
        }

        internal static bool IsItemInListInFrontOfPointer(List<Item> checkList)
        {
            if (GetItemInFrontOfPointerAndInList(checkList))
            {
                return true;
            }

            return false;
        }

        // Cleans the supplied JSON string of MonoBehaviour references and empty lists.
        internal static string CleanUpJSON(string jsonString)
        {
            // Empty arrays are removed first, then reference-valued fields; both passes edit raw
            // text rather than parsing JSON.
            jsonString = RemoveEmptyArraysAndListsFromJSON(jsonString);
            jsonString = RemoveNonSerializableVariablesFromJSON(jsonString);

            return jsonString;
        }

        /// <summary>
        /// Removes fields whose value is an object, or an array starting with one, whose first key
        /// is m_FileID or instanceID. The key name is recovered by walking back to the previous
        /// quote and collecting characters. For example, {"a":1,"tex":{"instanceID":42}} yields tex
        /// and becomes {"a":1}.
        /// </summary>
        private static string RemoveNonSerializableVariablesFromJSON(string jsonString)
        {          
            foreach(string signal in new string[] { "\":{\"m_FileID\":", "\":{\"instanceID\":", "\":[{\"m_FileID\":", "\":[{\"instanceID\":" })
            {
                // Removal targets the first field with that name, so a same-named field earlier in
                // the text goes first and the loop repeats.
                while (jsonString.Contains(signal))
                {
                    List<char> variableChars = new List<char>();

                    for (int i = jsonString.IndexOf(signal) - 1; i > 0; i--)
                    {
                        if (jsonString[i] == '"')
                        {
                            jsonString = RemoveVariablesByNameFromJSON(jsonString, new string[] { new string(variableChars.ToArray()) });

                            variableChars = new List<char>();

                            break;
                        }
                        else
                        {
                            variableChars.Insert(0, jsonString[i]);
                        }
                    }
                }
            }

            return jsonString;
        }

        // Removes all empty arrays and lists
        private static string RemoveEmptyArraysAndListsFromJSON(string jsonString)
        {
            // Each pass removes the first key whose value is [] together with one comma; in
            // {"a":1,"l":[],"b":2} the key follows a comma, so ,"l":[] goes and {"a":1,"b":2}
            // remains.
            while (jsonString.Contains("\":[]"))
            {
                int arrayCharIndex = jsonString.IndexOf("\":[]");

                int cleanIndex = arrayCharIndex;

                for (int i = arrayCharIndex - 1; i > 0; i--)
                {
                    if (jsonString[i] == '"')
                    {
                        if (jsonString[i - 1] == ',')
                        {
                            cleanIndex = i - 1; // Decrease index to remove preceding comma, which would otherwise mess up the JSON string.
                        }
                        else
                        {
                            cleanIndex = i;
                        }

                        break;
                    }
                }

                // Skip next characters (to avoid deleting comma).
                int skip = 4;

                // A key right after an opening brace has no comma before it, so the trailing comma
                // is taken instead: {"l":[],"b":2} becomes {"b":2}.
                if (jsonString[cleanIndex - 1] == '{' && jsonString[arrayCharIndex + skip] == ',') 
                {
                    skip = 5;
                }

                jsonString = jsonString.Remove(cleanIndex, arrayCharIndex - cleanIndex + skip);
            }

            return jsonString;
        }
        
        /// <summary>
        /// Removes the first occurrence of each named field with its value, tracking brace and
        /// bracket depth from the key's opening quote. At depth 0 it stops on a comma, which goes
        /// too, or on a closing brace not followed by a comma.
        /// </summary>
        internal static string RemoveVariablesByNameFromJSON(string jsonString, string[] variablesToRemove)
        {            
            foreach (string variableToRemove in variablesToRemove)
            {
                string variableStartString = "\"" + variableToRemove + "\":";

                if (jsonString.Contains(variableStartString))
                {
                    int startIndex = jsonString.IndexOf(variableStartString);
                    int endIndex = startIndex;
                    int indentations = 0;

                    for (int i = startIndex; i < jsonString.Length - 1; i++)
                    {
                        endIndex = i + 1;

                        switch (jsonString[i])
                        {
                            case '{':
                                indentations++;
                                break;
                            case '[':
                                indentations++;
                                break;
                            case '}':
                                indentations--;
                                break;
                            case ']':
                                indentations--;
                        
                                break;
                        }

                        // In {"tex":{"instanceID":42},"b":2} the inner brace is followed by a
                        // comma, so the scan continues to that comma and {"b":2} remains.
                        if ((jsonString[i] == ',' || (jsonString[i] == '}' && jsonString[i + 1] != ',')) && indentations == 0)
                        {
                            break;
                        }
                    }

                    // For a last field such as tex in {"a":1,"tex":{"instanceID":42}}, endIndex
                    // lands on the outer brace, so the preceding comma is removed and {"a":1}
                    // remains.
                    if (jsonString[endIndex] == '}' && jsonString[startIndex - 1] == ',')
                    {
                        startIndex--;
                    }

                    jsonString = jsonString.Remove(startIndex, endIndex - startIndex);
                }
            }

            return jsonString;
        }

        public static void SetTouchControlMode(TouchControlMode newTouchControlMode)
        {
            ItemManager.DeselectAllItems();

            touchControlMode = newTouchControlMode;
        }

        /// <summary>
        /// Uses the first list with a matching name; with none, the freshly built BanList is
        /// checked, and a null or empty ID list gives false.
        /// </summary>
        public static bool IsItemInBanList(string banListName, int itemID)
        {
            BanList banList = new BanList();

            foreach (BanList pickedBanList in BanLists)
            {
                if (pickedBanList.name == banListName)
                {
                    banList = pickedBanList;
                    break;
                }
            }

            if (banList.bannedItemIDs == null || banList.bannedItemIDs.Count == 0)
                return false;

            foreach (int bannedID in banList.bannedItemIDs)
            {
                if (bannedID == itemID)
                    return true;
            }

            return false;
        }
    }

    public enum ShapeCreationStatus
    {
        Stable,
        Falling,
        Shaking
    }
}
