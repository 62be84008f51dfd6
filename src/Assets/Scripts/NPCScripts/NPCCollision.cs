/*
 * Each frame nudges an NPC cat out of any collider on the chosen layers that overlaps a 1.8-radius
 * circle at its center, skipping the cat's own parts. Pushing pauses while a prophecy runs and for
 * a short time around climbing.
 */
using UnityEngine;

namespace Cat
{
    /// <summary>
    /// Pushes the npc away from nearby colliders.
    /// </summary>
    public class NPCCollision : MonoBehaviour
    {
        private CatPartManager catPartManager;
        private CatControls catControls;
        private float climbCooldown;

        [SerializeField]
        private LayerMask layerMask;



        private void Awake()
        {
            catPartManager = GetComponent<CatPartManager>();
            catControls = GetComponent<CatControls>();
        }

        private void Update()
        {
            if (catControls.Climbing)
            {
                // Set to 4 but clamped to 1 below, so pushing resumes about one second after
                // climbing stops.
                climbCooldown = 4f;
            }
            else
            {
                climbCooldown -= Time.deltaTime;
            }
            climbCooldown = Mathf.Clamp01(climbCooldown);

            // Do nothing about the collider and collision when prophesizing
            if (ProphecySystem.Prophet.Prophecising || climbCooldown > 0)
                return;

            foreach (RaycastHit2D c in Physics2D.CircleCastAll(catPartManager.GetCatCenter(), 1.8f, Vector2.zero, 1, (int)layerMask))
            {
                // Ignore any collisions with cat parts.
                if (catPartManager.Parts.Contains(c.transform.gameObject))
                    continue;

                // Pushes along the hit normal by half the distance to the hit point per second; a
                // point 1.2 away moves the cat 0.6 units per second.
                catPartManager.MoveCat(catPartManager.GetCatCenter() + (Vector3)(c.normal * Vector2.Distance(catPartManager.GetCatCenter(), c.point) * .5f * Time.deltaTime));
            }
        }
    }
}
