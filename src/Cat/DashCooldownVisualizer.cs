/*
 * A bar that moves to the cat's center plus offset in LateUpdate, after movement, each frame. It
 * shows the cooldown as a width, scaled from the scale it had in Awake.
 */
using UnityEngine;

namespace Cat
{
    public class DashCooldownVisualizer : MonoBehaviour
    {
        internal CatPartManager catPartManager;

        [SerializeField] private Vector3 offset = new Vector3(0f, 1f, 0f);

        private Vector3 fullScale;

        private void Awake()
        {
            fullScale = transform.localScale;
        }

        private void LateUpdate()
        {
            if (catPartManager)
            {
                transform.position = catPartManager.GetCatCenter() + offset;
            }
        }

        internal void UpdateVisualization(float cooldown, float cooldownMax)
        {
            // Example: a cooldown of 0.5 with cooldownMax 2 gives a quarter of the full width.
            // Values above the max stay at full width.
            transform.localScale = new Vector3(fullScale.x * Mathf.Clamp01(cooldown / cooldownMax), fullScale.y, fullScale.z);
        }
    }
}
