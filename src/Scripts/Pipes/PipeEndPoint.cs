/*
 * Marks one end of a pipe and feeds objects into it: players and PipeEnemy objects on collision,
 * and FireObject on trigger. The End flag tells Pipe.EnterPipe whether entry happened at the last
 * of the pipe's Positions.
 */
using Cat;
using UnityEngine;

namespace PipeSystem
{
    public class PipeEndPoint : MonoBehaviour
    {
        internal bool End { get; private set; }

        private void Start()
        {
            // Vector3 == is approximate in Unity, so tiny float drift still counts as the last
            // position.
            if (transform.position == GetComponentInParent<Pipe>().Positions[GetComponentInParent<Pipe>().Positions.Count - 1])
            {
                End = true;
            }
        }

        private void OnCollisionEnter2D(Collision2D c)
        {
            if (c.gameObject.tag == "Player")
            {
                // The parent of the Player-tagged collider, not the collider itself, is handed to
                // the pipe.
                GetComponentInParent<Pipe>().EnterPipe(c.transform.parent.gameObject, End, null);
            }
            else if (c.gameObject.GetComponent<PipeEnemy>())
            {
                GetComponentInParent<Pipe>().EnterPipe(c.gameObject, End, null);
            }
        }
        
        private void OnTriggerEnter2D(Collider2D c)
        {
            if (c.gameObject.GetComponent<FireObject>())
            {
                HandleFire(c.gameObject.GetComponent<FireObject>());
            }
        }

        public void HandleFire(FireObject fireObject)
        {
            GetComponentInParent<Pipe>().EnterPipe(fireObject.gameObject, End, null);
            fireObject.movementAllowed = false;
        }
    }
}
