/*
 * A trigger collider on part of an enemy that damages the nearest EnemyGeneral in its parents when
 * an object on one of the chosen layers enters it.
 */
using UnityEngine;

namespace Enemy
{
    [RequireComponent(typeof(Collider2D))]
    public class EnemyWeakPoint : MonoBehaviour
    {
        [SerializeField] private int damageAmount = 1;
        
        private EnemyGeneral enemyGeneral;

        [SerializeField] private LayerMask hitDetectionLayer;
        
        private void Start()
        {
            if (GetComponentInParent<EnemyGeneral>())
            {
                enemyGeneral = GetComponentInParent<EnemyGeneral>();
            }
            else
            {
                Debug.LogWarning("No EnemyGeneral component found on parent. Weak point hits will not cause damage.");
            }
        }

        private void OnTriggerEnter2D(Collider2D t)
        {
            // Tests the layer's bit. For layer 8, 1 << 8 is 256, and OR-ing it in leaves the mask
            // unchanged only if that bit was already set.
            if (hitDetectionLayer == (hitDetectionLayer | (1 << t.gameObject.layer)))
            {
                enemyGeneral.CauseDamage(damageAmount);
            }
        }

    }
}
