/*
 * Lets an enemy register with a pipe at most once per trip. After hitting an endpoint it finds its
 * PipeObject and waits for ExitedPipeAction to clear inPipe.
 */
using UnityEngine;

namespace PipeSystem
{
    public class PipeEnemy : MonoBehaviour
    {
        private bool inPipe = false;
        
        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (inPipe) {
                return;
            }
            
            PipeEndPoint ep = collision.gameObject.GetComponent<PipeEndPoint>();

            if (ep)
            {
                PipeObject pipeObject = ep.GetComponentInParent<Pipe>().GetPipeObjectOfGameObject(gameObject);

                // If the pipe holds no PipeObject for this enemy yet, inPipe stays false and the
                // next endpoint hit retries.
                if (pipeObject != null)
                {
                    pipeObject.ExitedPipeAction += ExitedPipe;
                    inPipe = true;
                }
            }
        }

        private void ExitedPipe()
        {
            inPipe = false;
        }
    }
}
