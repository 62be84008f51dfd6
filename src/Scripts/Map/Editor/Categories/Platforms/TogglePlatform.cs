/*
 * Makes a platform, or each of its repeating pieces, shrink to nothing and grow back under one of
 * three modes, all of which need active to be set. In timed mode Update flips visibility every
 * frequency seconds. In onCollision mode a touch from a cat or hookshot layer hides it, and Update
 * brings it back after onCollisionHiddenTime tenths of a second. In needsGreen mode, events from
 * the shared CharacterSwitcher and CatControls show it only while the green character is liquid,
 * or the reverse when inverted. SetVisibility records the hidden flag and starts a scale coroutine
 * per piece, which also updates the indicators built by CreateIndicators.
 */
using System.Collections; 
using System.Collections.Generic;
using UnityEngine;
using PolyMap;
using Cinemachine;
using Rewired;
using System.Linq;
using Cat;


[DataEditorComponent("EDITOR_DATAEDITOR_TOGGLEPLATFORM_TITLE")]
public class TogglePlatform : MonoBehaviour
{

    [DataEditorToggle("EDITOR_DATAEDITOR_TOGGLEPLATFORM_ACTIVE_TOGGLE_LABEL")]
    public bool active = false;


    [DataEditorConditional("active", true)]
    [DataEditorToggle("EDITOR_DATAEDITOR_TOGGLEPLATFORM_ONCOLLISION_TOGGLE_LABEL")]
    public bool onCollision;

    [DataEditorConditional("active", true)]
    [DataEditorConditional("needsGreen", false)]
    [DataEditorConditional("onCollision", true)]
    [DataEditorSlider("GENERIC_UILABEL_DURATION", 10, 100, true, true, true, true, new float[] { })]
    public int onCollisionHiddenTime = 10; // in 10ths of a second.
    /// <summary>
    /// Shared by every instance and filled once by SetCollisionActivationLayers.
    /// </summary>
    static LayerMask collisionActivationLayers;

    PolyMap.Shape shape;
    PolyMap.Item item;

    [DataEditorConditional("active", true)]
    [DataEditorConditional("needsGreen", false)]
    [DataEditorConditional("onCollision", false)]
    [DataEditorSlider("GENERIC_UILABEL_FREQUENCY", 1, 10, true, false, true, false, new float[] { })]
    public float frequency = 1;
    /// <summary>
    /// Static references, found once on the object named Cat and reused by every platform.
    /// </summary>
    static CatControls catControls;
    static CharacterSwitcher characterSwitcher;

    [DataEditorConditional("active", true)]
    [DataEditorConditional("onCollision", false)]
    [DataEditorToggle("EDITOR_DATAEDITOR_TOGGLEPLATFORM_INVERTED_TOGGLE_LABEL")]
    public bool inverted;
    /// <summary>
    /// Scale captured in Awake; every shown piece, repeating objects included, grows back to this
    /// value.
    /// </summary>
    Vector3 startScale;
    /// <summary>
    /// In timed mode Update passes this to SetVisibility, so each tick flips the state.
    /// </summary>
    bool hidden;


    [DataEditorConditional("active", true)]
    [DataEditorConditional("onCollision", false)]
    [DataEditorToggle("EDITOR_DATAEDITOR_TOGGLEPLATFORM_NEEDSGREEN_TOGGLE_LABEL")]
    public bool needsGreen;
    bool isGreen;
    /// <summary>
    /// Seconds counted toward the next toggle or reappearance, reset to 0 after each.
    /// </summary>
    float timer;

    [DataEditorConditional("active", true)]
    [DataEditorConditional("onCollision", false)]
    [DataEditorToggle("GENERIC_UILABEL_TURBO")]
    public bool turbo;
    bool freeze;
    /// <summary>
    /// Setting it reruns CheckState with the cat's current state, so a needsGreen platform catches
    /// up once unfrozen; CheckState does nothing while Freeze is true.
    /// </summary>
    public bool Freeze {
        get => freeze;
        set {
            freeze = value;
            CheckCurrentState();
        }
    }


    [IgnoreWhenSaving, SerializeField] GameObject indicatorPrefab;
    [IgnoreWhenSaving, SerializeField] GameObject activeIndicatorPrefab;
    [IgnoreWhenSaving, SerializeField] Vector3 activeIndicatorScale = new Vector3(1,1,1);
    [IgnoreWhenSaving, SerializeField] bool parentIndicatorsToTransform;
    /// <summary>
    /// Indexed like shape.RepeatingObjects; a slot holds null when its prefab is not set.
    /// </summary>
    List<GameObject> indicators = new List<GameObject>();    
    List<GameObject> activeIndicators = new List<GameObject>();    

    [IgnoreWhenSaving, SerializeField] bool scaleHorizontalOnlyOnCollision;



    void Awake()
    {
        startScale = transform.localScale;
        // Only the first instance does the lookups; later instances reuse the static references.
        if(!characterSwitcher) characterSwitcher = GameObject.Find("Cat").GetComponent<CharacterSwitcher>();
        if(!catControls) catControls = GameObject.Find("Cat").GetComponent<CatControls>();
        // These are removed in OnDestroy, not OnDisable, so a disabled platform still tracks
        // character and state changes.
        characterSwitcher.CharacterSwitchedAction += CheckCharacter;
        catControls.StateSwitchAction += CheckState;
        shape = GetComponent<Shape>();
        item = GetComponent<Item>();
        SetCollisionActivationLayers();
    }



    void Start()
    {
        CreateIndicators();

        // A needsGreen platform starts hidden, or shown if inverted; any other starts shown, or
        // hidden if inverted.
        if(needsGreen && GameObject.Find("Cat"))
        { // Don't delete!
            SetVisibility(inverted);
        }
        else
        {
            SetVisibility(!inverted);
        }
    }



    void OnEnable()
    {
        // onCollision mode clears these options, so only the collision rules drive the platform.
        if(onCollision)
        {
            needsGreen = false;
            inverted = false;
            turbo = false;
        }

        CreateIndicators();

        if(onCollision)
        {
            TurboFreezeArea.SpawnAction += HandleTurboFreezeAreaSpawn;
            TurboFreezeArea.DespawnAction += HandleTurboFreezeAreaDespawn;
            if(!item) item = GetComponent<Item>();
            // For items with data id 1, child 1 of each repeating object is pointed back here
            // through PassCollisionToTogglePlatform, so collisions on those pieces reach this
            // component.
            if(item && item.data.id == 1)
            {
                foreach (GameObject repeatingObject in shape.RepeatingObjects)
                {
                    if(repeatingObject)
                    {
                        repeatingObject.transform.GetChild(1).GetComponent<PassCollisionToTogglePlatform>().togglePlatform = this;
                    }
                }
            }
            // Skips the visibility reset because OnDisable has already restored full scale and set
            // hidden to false.
            return;
        }
        if(needsGreen && GameObject.Find("Cat"))
        { // Don't delete!
            SetVisibility(inverted);
        }
        else
        {
            SetVisibility(!inverted);
        }
    }



    void OnDisable()
    {
        transform.localScale = startScale;
        hidden = false;
        // Cancels any running scale animation, so the platform comes back fully visible when
        // enabled again.
        StopAllCoroutines();
        transform.localScale = startScale;
        if(onCollision)
        {
            TurboFreezeArea.SpawnAction -= HandleTurboFreezeAreaSpawn;
            TurboFreezeArea.DespawnAction -= HandleTurboFreezeAreaDespawn;
        }
    }



    void OnDestroy()
    {
        if(characterSwitcher) characterSwitcher.CharacterSwitchedAction -= CheckCharacter;
        if(catControls) catControls.StateSwitchAction -= CheckState;
        // Indicators may not be parented to this object, so they are destroyed explicitly.
        for (int i = 0; i < indicators.Count; i++)
        {
            Destroy(indicators[i]);
        }
        for (int i = 0; i < activeIndicators.Count; i++)
        {
            Destroy(activeIndicators[i]);
        }
    }



    void Update()
    {
        // needsGreen platforms are driven only by events, never by the timer.
        if(!active||needsGreen) return;
        if(onCollision)
        {
            if (!hidden) return;
            timer += (Freeze ? 0 : 1) * Time.deltaTime;
            // For example, onCollisionHiddenTime 25 brings the platform back after 2.5 seconds of
            // unfrozen time.
            if (timer >= ((float)(onCollisionHiddenTime) / 10f))
            {
                SetVisibility(true);
                timer = 0;
            }
        }
        else
        {
            // Turbo counts 8 times faster, so a frequency of 1 toggles every 0.125 seconds.
            timer += (turbo ? 8 : 1) * (Freeze ? 0 : 1) * Time.deltaTime;
            if (timer >= frequency)
            {
                // Passing hidden flips the state: a hidden platform is shown and a shown one is
                // hidden.
                SetVisibility(hidden);
                timer = 0;
            }
        }
    }



    public void OnCollisionEnter2D(Collision2D collision2D)
    {
        if(!onCollision || hidden||Freeze) return;
        // Tests the collider's layer bit against the mask; for layer 9 this checks the bit 1 << 9
        // = 512.
        if ((collisionActivationLayers & (1 << collision2D.collider.gameObject.layer)) != 0)
        {
            SetVisibility(false);
        }
    }



    void CreateIndicators()
    {
        if(!active) return;
        // Runs once; later enables reuse the existing indicators.
        if(indicators.Count != 0) return;
        int count = 1;
        if(shape) count = shape.RepeatingObjects.Count;
        indicators.Capacity = count;
        activeIndicators.Capacity = count;

        for (int i = 0; i < count; i++)
        {
            // Null placeholders keep both lists aligned with the repeating-object index used by
            // SetVisibilityCoroutine.
            indicators.Add(null);
            activeIndicators.Add(null);
            GameObject ReferenceObject = gameObject;
            if(shape) ReferenceObject = shape.RepeatingObjects[i];
            // Active indicators exist only for needsGreen platforms.
            if(activeIndicatorPrefab && needsGreen)
            {
                GameObject activeIndicator = Instantiate(activeIndicatorPrefab, ReferenceObject.transform.position, Quaternion.identity, parentIndicatorsToTransform ? transform : null);
                activeIndicators[i] = activeIndicator;
            }
            if(indicatorPrefab)
            {
                GameObject indicator = Instantiate(indicatorPrefab, ReferenceObject.transform.position, Quaternion.identity, parentIndicatorsToTransform ? transform : null);
                indicators[i] = indicator;
            }
        }
    }



    void CheckStartVisibility()
    {
        if(!active) return;
        CheckCharacter(Characters.Default, Characters.Default);
        CheckState((int)Cat.State.Normal);
    }



    void CheckCharacter(Characters lastCharacter, Characters currentCharacter)
    {
        if(!active) return;

        if(currentCharacter == Characters.Green)
        {
            isGreen = true;
        } 
        else {
            isGreen = false;
        }
        CheckCurrentState();
    }



    void CheckState(int state)
    {
        if(!active) return;
        // Only needsGreen platforms that are not in turbo, frozen or onCollision mode react to
        // state changes.
        if(turbo || Freeze|| !needsGreen || onCollision) return; // Keep turbo check in case the needsGreen check is removed

        // A non-green character returns the platform to its default, hidden if not inverted and
        // shown if inverted, only when it is not already there.
        if(!isGreen)
        {
            if(hidden && inverted || !hidden && !inverted)
            {
                SetVisibility(inverted); // Don't delete!
                return;
            }
            return;
        }
        // For the green character, visibility follows the Liquid state, reversed when inverted.
        if(inverted)
        {
            SetVisibility(state != (int)Cat.State.Liquid); 
        }
        else
        {
            SetVisibility(state == (int)Cat.State.Liquid);
        }
    }



    void CheckCurrentState()
    {
        CheckState((int)catControls.CurrentState);
    }



    void SetVisibility(bool setTo)
    {
        // Unity's bool check is false once the component is destroyed, so event callbacks that
        // arrive afterwards return here.
        if(!this) return;
        // Pieces animate separately unless there is no shape or the item's data id is 2; in that
        // case the whole object scales.
        if(shape && item.data.id != 2)
        {
            for (int i = 0; i < shape.RepeatingObjects.Count; i++)
            {
                try
                {
                    StartCoroutine(SetVisibilityCoroutine(setTo, shape.RepeatingObjects[i], i));
                }
                catch{}
            }
        }
        else
        {
            StartCoroutine(SetVisibilityCoroutine(setTo));
        }
        // hidden changes at once, before the animations finish.
        hidden = !setTo;
    }



    IEnumerator SetVisibilityCoroutine(bool setTo, GameObject target = null, int index = 0)
    {
        if(!target) target = gameObject;
        Vector3 targetScale;
        Vector3 startingScale = target.transform.localScale;

        if(setTo)
        {
            // When a needsGreen piece is shown, its Spinner rotation is reset.
            if(needsGreen && target.GetComponent<Spinner>())
            {
                target.GetComponent<Spinner>().ResetRotation();
            }
            targetScale = startScale;
            if(index < indicators.Count && indicators[index])
            {
                // On show, child 1 of the indicator is turned off; on hide it turns on only for
                // needsGreen platforms.
                indicators[index].transform.GetChild(1).gameObject.SetActive(false); 
            }
            if(index < activeIndicators.Count && activeIndicators[index])
            {
                activeIndicators[index].transform.localScale = activeIndicatorScale; 
            }
        }
        else
        {
            targetScale = Vector3.zero;
            if(index < indicators.Count && indicators[index])
            {
                indicators[index].transform.GetChild(1).gameObject.SetActive(needsGreen); 
            }
            if(index < activeIndicators.Count && activeIndicators[index])
            {
                activeIndicators[index].transform.localScale = Vector3.zero; 
            }
        }
        // Collision platforms with this option shrink only in width and keep their height.
        if(onCollision && scaleHorizontalOnlyOnCollision) targetScale.y = startScale.y;
        

        // Speed is read again every frame. A frozen onCollision platform (speed 0) therefore
        // pauses mid-animation, while a frozen timed platform breaks out and snaps to the target.
        for (float i = 0, speed = GetScaleAnimationSpeed(); i < 1; i += speed * Time.deltaTime)
        {
            speed = GetScaleAnimationSpeed();
            if(target) target.transform.localScale = Vector3.Lerp(startingScale, targetScale, i);
            yield return new WaitForEndOfFrame();
            if(Freeze && !onCollision)
            {
                break;
            }
        }
        if(target) target.transform.localScale = targetScale;
    }



    /// <summary>
    /// Progress per second is 15 (about 0.07 s per animation) normally, 3 (about 0.33 s) in
    /// onCollision mode, and 0 when an onCollision platform is frozen.
    /// </summary>
    float GetScaleAnimationSpeed()
    {
        return (onCollision ? 3 : 15) * ((onCollision && Freeze) ? 0 : 1);
    }



    void HandleTurboFreezeAreaSpawn()
    {
        // Only hidden onCollision platforms whose position lies inside the area's box are frozen,
        // which stops their reappearance timer.
        if(!onCollision||!hidden) return;
        if(TurboFreezeArea.Instance)
        {
            if(TurboFreezeArea.Instance.BoxCollider.bounds.Contains(transform.position))
            {
                Freeze = true;
            }
        }
    }



    void HandleTurboFreezeAreaDespawn()
    {
        if(!onCollision || !Freeze) return;
        Freeze = false;
    }



    void SetCollisionActivationLayers()
    {
        // A nonzero mask means an earlier instance already built it.
        if((int)collisionActivationLayers > 0) return;
        collisionActivationLayers = (1 << LayerMask.NameToLayer("Cat") 
                                   | 1 << LayerMask.NameToLayer("Liquid Cat") 
                                   | 1 << LayerMask.NameToLayer("Floating Cat") 
                                   | 1 << LayerMask.NameToLayer("Hookshot")
                                    );
    }
}
