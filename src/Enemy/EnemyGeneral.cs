/*
 * Drives a simple patrolling enemy. Each physics step it sets a constant horizontal speed in the
 * current direction and, when not cooling down, raycasts left and right for walls, turning around
 * with an upward hop on a hit. Damage lowers health, and reaching zero starts a death sequence
 * that removes physics, fades the sprite, shrinks the object and destroys it. Effects and the
 * sprite are optional and only log a warning when unassigned.
 */
using System.Collections;
using Rewired;
using UnityEngine;
using UnityEngine.Serialization;

namespace Enemy
{
    [RequireComponent(typeof(Rigidbody2D))]
    public class EnemyGeneral : MonoBehaviour
    {
        private int health = 1;

        /// <summary>
        /// Defaults to Left, the first enum value, so a fresh enemy walks left.
        /// </summary>
        private EnemyDirection currentDirection;
        private float movementForce = 2.1f;

        private float directionFlipJumpForce = 3.5f;
        
        [SerializeField] private LayerMask wallDetectionLayerMask;
        private float wallDetectionRange = 0.5f;
        private float directionFlipMaxCooldown = 0.1f;
        private float directionFlipCurrentCooldown;

        [SerializeField] private SpriteRenderer enemySprite;
        private Color deathColor = new Color(1, 1, 1, 0);

        [SerializeField] private GameObject flipEffect;
        [SerializeField] private GameObject deathEffect;
        
        private void FixedUpdate()
        {
            // Only x is overwritten, so y keeps gravity and the hop impulse from FlipDirection.
            Vector2 velocity = GetComponent<Rigidbody2D>().velocity;
            switch (currentDirection)
            {
                case EnemyDirection.Left:
                    velocity.x = -movementForce;
                    break;
                
                case EnemyDirection.Right:
                    velocity.x = movementForce;
                    break;
            }
            GetComponent<Rigidbody2D>().velocity = velocity;

            // The exact zero test works because FlipCooldown sets the value back to 0 at its end.
            // A hit on either side flips, so a wall behind the enemy also triggers a turn.
            if (directionFlipCurrentCooldown == 0)
            {
                RaycastHit2D wallLeft = Physics2D.Raycast(transform.position, Vector2.left, wallDetectionRange, wallDetectionLayerMask);
                RaycastHit2D wallRight = Physics2D.Raycast(transform.position, Vector2.right, wallDetectionRange, wallDetectionLayerMask);

                if (wallLeft || wallRight)
                {
                    FlipDirection();
                }
            }
        }

        private void FlipDirection()
        {
            switch (currentDirection)
            {
                case EnemyDirection.Left:
                    currentDirection = EnemyDirection.Right;
                    // With the defaults the impulse is (1.05, 3.5): half the walking speed toward
                    // the new direction plus an upward hop.
                    GetComponent<Rigidbody2D>().AddForce(new Vector2(movementForce / 2, directionFlipJumpForce), ForceMode2D.Impulse);
                    break;
                
                case EnemyDirection.Right:
                    currentDirection = EnemyDirection.Left;
                    GetComponent<Rigidbody2D>().AddForce(new Vector2(-movementForce / 2, directionFlipJumpForce), ForceMode2D.Impulse);
                    break;
            }
            
            if (flipEffect)
            {
                Instantiate(flipEffect, transform.position, Quaternion.identity);
            }
            else
            {
                Debug.LogWarning("No flip particle effect set in the EnemyGeneral component. Not spawning it.");
            }

            StartCoroutine(FlipCooldown());
        }

        private IEnumerator FlipCooldown()
        {
            // Ticks once per frame through WaitForEndOfFrame, so 0.1 s lasts about six frames at
            // 60 fps.
            directionFlipCurrentCooldown = directionFlipMaxCooldown;

            while (directionFlipCurrentCooldown > 0)
            {
                directionFlipCurrentCooldown -= Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            directionFlipCurrentCooldown = 0;
        }

        internal void CauseDamage(int amount)
        {
            // Damage that would reach zero or below clamps health to 0. With the default health of
            // 1, any positive amount kills.
            if (health - amount <= 0)
            {
                health = 0;
                StartCoroutine(DeathCoroutine());
                return;
            }

            health -= amount;
        }

        private IEnumerator DeathCoroutine()
        {
            // Removing the body and these colliders first stops physics movement during the
            // animation.
            Destroy(GetComponent<Rigidbody2D>());
            Destroy(GetComponent<BoxCollider2D>());
            Destroy(GetComponentInChildren<BoxCollider2D>());

            if (deathEffect)
            {
                Instantiate(deathEffect, transform.position, Quaternion.identity);
            }
            else
            {
                Debug.LogWarning("No death particle effect set in the EnemyGeneral component. Not spawning it.");
            }

            if (enemySprite)
            {
                Color originalColor = enemySprite.color;

                // f grows by half the frame time, so the fade to transparent white takes about 2
                // seconds.
                for (float f = 0; f < 1; f += 0.5f * Time.deltaTime)
                {
                    enemySprite.color = Color.Lerp(originalColor, deathColor, f);
                    yield return new WaitForEndOfFrame();
                }
            }
            else
            {
                Debug.LogWarning("No enemy sprite set. Not fading color.");
            }

            // Scale is multiplied by f every frame, so the shrinking compounds and is fast. f
            // itself falls from 1 over about 5 seconds, after which scale is forced to zero.
            for (float f = 1; f > 0; f -= 0.2f * Time.deltaTime)
            {
                Vector3 scale = new Vector3(transform.localScale.x * f, transform.localScale.y * f, 1);
                transform.localScale = scale;
                yield return new WaitForEndOfFrame();
            }

            transform.localScale = Vector3.zero;

            Destroy(gameObject);
        }

        private enum EnemyDirection
        {
            Left,
            Right
        };
        
    }
}
