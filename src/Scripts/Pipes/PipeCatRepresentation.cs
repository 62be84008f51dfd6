using DOOFUS;
using System;
using System.Collections;
using System.Collections.Generic;
using Cat;
using Rewired;
using UnityEngine;

namespace PipeSystem
{
    public class PipeCatRepresentation : MonoBehaviour
    {
        private PipeObject cat;
        private CatHealth health;

        [SerializeField] private SpriteRenderer[] faceSprites;
        [SerializeField] private Material[] materials;
        [SerializeField] private AudioSource audioSource;

        /// <summary>
        /// Static, and raised on every hit by either tag, whichever representation was hit.
        /// </summary>
        public static Action damageTakenAction;

        public void Destroy(Vector3 goToPosition)
        {
            // The object lingers for one second at the target with its collider off, so it can no
            // longer hurt the cat.
            Destroy(gameObject, 1f);
            transform.position = goToPosition;

            GetComponent<Collider2D>().enabled = false;
        
            // Child 1 is stopped, set not to loop and unparented. The next child then becomes
            // index 1, so the repeated block handles it too, and child 0 is destroyed at once.
            var mainModule = transform.GetChild(1).GetComponent<ParticleSystem>().main;
            transform.GetChild(1).GetComponent<ParticleSystem>().Stop();
            mainModule.loop = false;
            transform.GetChild(1).SetParent(null);
        
            var mainModule2 = transform.GetChild(1).GetComponent<ParticleSystem>().main;

            transform.GetChild(1).GetComponent<ParticleSystem>().Stop();
            mainModule2.loop = false;
            transform.GetChild(1).SetParent(null);
        
            Destroy(transform.GetChild(0).gameObject);
        
            // Any exception while unsubscribing, such as a NullReferenceException when Setup never
            // ran, is swallowed.
            try
            {
                health.DeathAction -= CatDeath;
            }
            catch
            {
            }
        }

        public void Setup(PipeObject pipeCat)
        {
            health = pipeCat.actualGameObject.GetComponent<CatHealth>();
            cat = pipeCat;

            ExpressionManager exprManager = GetComponentInChildren<ExpressionManager>();

            // If the real cat has an ExpressionManager, it is mirrored live. Otherwise the last
            // expression index of the representation currently stored on the PipeObject becomes
            // the start expression.
            if (pipeCat.actualGameObject.GetComponentInChildren<ExpressionManager>())
            {
                exprManager.MirrorFrom = pipeCat.actualGameObject.GetComponentInChildren<ExpressionManager>();
            }
            else if (pipeCat.representation.GetComponentInChildren<ExpressionManager>())
            {
                exprManager.StartExpression =
                    pipeCat.representation.GetComponentInChildren<ExpressionManager>().GetLastExpressionIndex();
            }
            
            health.DeathAction += CatDeath;

            StartCoroutine(DelayedSetup());
        }

        private IEnumerator DelayedSetup()
        {
            yield return new WaitForEndOfFrame();

            if (RSSystem.RoomSettings.CurrentRoomSettings.blueLiquid)
            {
                foreach (SpriteRenderer sr in faceSprites)
                {
                    if (sr)
                    {
                        sr.color = Color.white;
                    }
                }

                foreach (Material m in materials)
                {
                    if (m)
                    {
                        m.color = new Color(0.1551f, 0.3268f, 0.7f, 1f);
                    }
                }
            }
        }

        private void OnDisable()
        {
            // Unsubscribing on disable keeps a disabled representation from exiting the pipe when
            // the cat dies.
            if (health)
            {
                health.DeathAction -= CatDeath;
            }
        }

        private void LateUpdate()
        {
            if (cat.controller != null)
            {
                // Mathf.Lerp clamps t, so summed stick magnitudes map 0 to 0.05 and 1 or more to
                // 0.3. Half a stick horizontally gives 0.175.
                audioSource.volume = Mathf.Lerp(.05f, .3f,
                    Mathf.Abs(cat.controller.GetAxis("Move Horizontal")) +
                    Mathf.Abs(cat.controller.GetAxis("Move Vertical")));
            }

            // The camera follows while the animation is unfinished, when there is no exit
            // direction, or while parented to a junction clone. Otherwise the sound is muted.
            if (!cat.animationFinished || cat.exitDirection == Vector2.zero ||
                transform.parent.name == "Pipe Junction(Clone)")
            {
                if (cat.cameraTransform)
                {
                    cat.cameraTransform.position = transform.position;
                    cat.cameraTransform.position += new Vector3(0, 0, -10f);

                    cat.metaballPlaneTransform.position =
                        new Vector3(transform.position.x, transform.position.y, 1f);
                }
            }
            else
            {
                audioSource.volume = 0;
            }
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            HandleCollision(collision.gameObject);
        }
        
        private void OnTriggerEnter2D(Collider2D collider)
        {
            HandleCollision(collider.gameObject);
        }

        private void HandleCollision(GameObject collidedObject)
        {
            if (collidedObject.tag == "Damage")
            {
                health.TakeDamage();
                damageTakenAction?.Invoke();
            }

            if (collidedObject.tag == "Instant Death")
            {
                health.Die();
                damageTakenAction?.Invoke();
            }
        }

        private void CatDeath()
        {
            GetComponentInParent<Pipe>().ExitPipe(cat, false);
        }
    }
}
