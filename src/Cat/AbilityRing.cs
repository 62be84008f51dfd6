/*
 * A ring that reacts when a cat part touches it. It takes control from the cat and waits
 * animationDuration, or fastAnimationDuration if fast is set. It then gives the ability chosen in
 * the current room settings, hands control back and hides itself. Touches from parts under an
 * NPCPathfinder, and touches during the animation, are ignored. AnimationPlaying is static, so all
 * rings share it.
 */
using System.Collections;
using Cat;
using UnityEngine;

[DataEditorComponent("EDITOR_DATAEDITOR_ABILITYRING_TITLE")]
public class AbilityRing : MonoBehaviour
{
    [DataEditorToggle("EDITOR_DATAEDITOR_ABILITYRING_FAST_TOGGLE_LABEL")]
    public bool fast;

    public static bool AnimationPlaying { get; private set; }

    [PolyMap.IgnoreWhenSaving] [SerializeField] private float animationDuration = 1.5f;
    [PolyMap.IgnoreWhenSaving] [SerializeField] private float fastAnimationDuration = 0.3f;

    private bool animating;

    private void OnTriggerEnter2D(Collider2D c)
    {
        // animating keeps a second touch during the wait from starting another coroutine.
        if (animating || !c.GetComponent<CatPart>() || c.GetComponentInParent<NPCPathfinder>())
        {
            return;
        }

        StartCoroutine(GiveAbility(c.GetComponentInParent<CatControls>()));
    }

    private IEnumerator GiveAbility(CatControls catControls)
    {
        animating = true;
        AnimationPlaying = true;
        catControls.AllowControl = false;

        yield return new WaitForSeconds(fast ? fastAnimationDuration : animationDuration);

        catControls.SetAbility((CatControls.Ability)RSSystem.RoomSettings.CurrentRoomSettings.abilityID);
        catControls.AllowControl = true;

        animating = false;
        AnimationPlaying = false;
        // Deactivating the object triggers OnDisable, which finds animating already false.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Deactivating the object stops the coroutine before it can clear the flags, so they are
    /// cleared here.
    /// </summary>
    private void OnDisable()
    {
        if (animating)
        {
            animating = false;
            AnimationPlaying = false;
        }
    }
}
