/*
 * A light that starts at size zero and grows toward maxSize while the player holds Action. Once
 * the button is released, or if no player is set, it shrinks at shrinkSpeed and destroys itself
 * when it reaches zero. Each frame it moves to the cat's center when a CatPartManager is assigned.
 */
using Rewired;
using UnityEngine;

namespace Cat
{
    public class CatLight : MonoBehaviour
    {
        internal Player player;
        internal CatPartManager catPartManager;

        [SerializeField] private float maxSize = 6f;
        [SerializeField] private float growSpeed = 8f;
        [SerializeField] private float shrinkSpeed = 16f;

        private float size;
        /// <summary>
        /// Latches: after one frame without the button, holding the button again does not make the
        /// light grow.
        /// </summary>
        private bool released;

        private void Update()
        {
            if (!released && player != null && player.GetButton("Action"))
            {
                size = Mathf.MoveTowards(size, maxSize, growSpeed * Time.deltaTime);
            }
            else
            {
                released = true;
                size = Mathf.MoveTowards(size, 0f, shrinkSpeed * Time.deltaTime);

                if (size <= 0f)
                {
                    Destroy(gameObject);
                    // Returns so that no position or scale is set on a destroyed object.
                    return;
                }
            }

            if (catPartManager)
            {
                transform.position = catPartManager.GetCatCenter();
            }

            transform.localScale = Vector3.one * size;
        }
    }
}
