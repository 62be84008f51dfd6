/*
 * A junction that passes objects between up to four pipes. Its endpoint slots, indexed up, down,
 * left, right, are found by 1.5-unit raycasts whenever the item is loaded from JSON, changes
 * state, or an object enters. Entering objects wait in parallel lists with a per-object cooldown.
 * Update then sends each one out: player-controlled objects by stick direction, others by their
 * exitDirection with the first connected pipe as fallback. Leaving hands the object to the chosen
 * pipe's EnterPipe.
 */
using System.Collections.Generic;
using Cat;
using PolyMap;
using UnityEngine;

namespace PipeSystem
{
    public class PipeJunction : MonoBehaviour
    {
        [SerializeField] private GameObject pipeCatRepresentationPrefab;

        [SerializeField] private LayerMask pipeEndPointCheckLayerMask;

        /// <summary>
        /// Must hold at least four entries, one per slot in raycast order, because
        /// CheckForEndPoints indexes them 0 to 3.
        /// </summary>
        [SerializeField] private LineRenderer[] pipeConnectionVisualizations = new LineRenderer[4];

        private PipeEndPoint[] connectedPipeEndPoints = new PipeEndPoint[4];
        /// <summary>
        /// pipeObjectsInside and pipeObjectCooldowns are parallel: index i of each belongs to the
        /// same object, so both are added to and removed from together.
        /// </summary>
        List<PipeObject> pipeObjectsInside = new List<PipeObject>();
        List<float> pipeObjectCooldowns = new List<float>();
        
        private float axisExitThreshold = .5f;
        
        private void Awake()
        {
            GetComponent<Item>().ItemCreatedFromJSONAction += CheckForEndPoints;
            GetComponent<Item>().StateChangedAction += CheckForEndPoints;
        }

        private void Update()
        {
            if (pipeObjectsInside.Count == 0)
            {
                return;
            }

            for (int i = 0; i < pipeObjectsInside.Count; i++)
            {
                // A cooling object skips routing this frame, and it is routed only once its timer
                // reaches zero or below.
                if (pipeObjectCooldowns[i] > 0)
                {
                    pipeObjectCooldowns[i] -= Time.deltaTime;
                    continue;
                }
                
                PipeObject p = pipeObjectsInside[i];

                if (p.controller == null)
                {
                    // Exact ±1 components pick a slot in the fixed priority up, down, left, right.
                    // Any other direction, or one whose slot is empty, falls back to the first
                    // connected slot in index order. With no pipes connected, the object stays and
                    // is retried next frame.
                    if (p.exitDirection.y == 1 && connectedPipeEndPoints[0] != null)
                    {
                        ExitJunction(p, connectedPipeEndPoints[0]);
                    }
                    else if (p.exitDirection.y == -1 && connectedPipeEndPoints[1] != null)
                    {
                        ExitJunction(p, connectedPipeEndPoints[1]);
                    }
                    else if (p.exitDirection.x == -1 && connectedPipeEndPoints[2] != null)
                    {
                        ExitJunction(p, connectedPipeEndPoints[2]);
                    }
                    else if (p.exitDirection.x == 1 && connectedPipeEndPoints[3] != null)
                    {
                        ExitJunction(p, connectedPipeEndPoints[3]);
                    }
                    else
                    {
                        for (int j = 0; j < 4; j++)
                        {
                            if (connectedPipeEndPoints[j] != null)
                            {
                                ExitJunction(p, connectedPipeEndPoints[j]);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    float horizontal = p.controller.GetAxis("Move Horizontal");
                    float vertical = p.controller.GetAxis("Move Vertical");

                    // Vertical input wins over horizontal, and an empty chosen slot does not fall
                    // through. With vertical 0.7, horizontal 0.9 and no upper pipe, the object
                    // waits. Input within ±0.5 leaves it in place.
                    if (vertical > axisExitThreshold)
                    {
                        if (connectedPipeEndPoints[0] != null)
                        {
                            ExitJunction(p, connectedPipeEndPoints[0]);
                        }
                    }
                    else if (vertical < -axisExitThreshold)
                    {
                        if (connectedPipeEndPoints[1] != null)
                        {
                            ExitJunction(p, connectedPipeEndPoints[1]);
                        }
                    }
                    else if (horizontal < -axisExitThreshold)
                    {
                        if (connectedPipeEndPoints[2] != null)
                        {
                            ExitJunction(p, connectedPipeEndPoints[2]);
                        }
                    }
                    else if(horizontal > axisExitThreshold)
                    {
                        if (connectedPipeEndPoints[3] != null)
                        {
                            ExitJunction(p, connectedPipeEndPoints[3]);
                        }
                    }
                }
            }
        }

        private void CheckForEndPoints(PolyMap.State state)
        {
            CheckForEndPoints();
        }

        private void CheckForEndPoints()
        {
            for (int i = 0; i < pipeConnectionVisualizations.Length; i++)
            {
                pipeConnectionVisualizations[i].enabled = false;
            }

            RaycastHit2D[] hits = new RaycastHit2D[4];

            hits[0] = Physics2D.Raycast(transform.position, Vector2.up, 1.5f, pipeEndPointCheckLayerMask);
            hits[1] = Physics2D.Raycast(transform.position, Vector2.down, 1.5f, pipeEndPointCheckLayerMask);
            hits[2] = Physics2D.Raycast(transform.position, Vector2.left, 1.5f, pipeEndPointCheckLayerMask);
            hits[3] = Physics2D.Raycast(transform.position, Vector2.right, 1.5f, pipeEndPointCheckLayerMask);

            for (int i = 0; i < 4; i++)
            {
                // Each slot is cleared before testing, so a pipe moved away since the last scan is
                // forgotten.
                connectedPipeEndPoints[i] = null;

                if (hits[i] && hits[i].transform.GetComponent<PipeEndPoint>())
                {
                    connectedPipeEndPoints[i] = hits[i].transform.GetComponent<PipeEndPoint>();

                    // Lines are drawn only in Play state, from the junction to the endpoint, and
                    // tinted with the junction's sprite color.
                    if (GetComponent<Item>().currentState == PolyMap.State.Play)
                    {
                        pipeConnectionVisualizations[i].enabled = true;

                        pipeConnectionVisualizations[i].SetPositions(new Vector3[]
                            { transform.position, hits[i].transform.position });
                        pipeConnectionVisualizations[i].material.color =
                            GetComponentInChildren<SpriteRenderer>().color;
                    }
                }
            }
        }
        
        internal void EnterJunction(PipeObject pipeObject)
        {
            // Rescanning here picks up pipes placed after the last load or state change.
            CheckForEndPoints();

            // Cats get a 0.05 s wait before their stick is read, while other objects can leave on
            // the next Update.
            if (pipeObject.actualGameObject.GetComponentInParent<CatPartManager>())
            {
                pipeObjectCooldowns.Add(.05f);
            }
            else
            {
                pipeObjectCooldowns.Add(0);
            }
            
            pipeObjectsInside.Add(pipeObject);
        }

        private void ExitJunction(PipeObject pipeObject, PipeEndPoint endPoint)
        {
            Pipe p = endPoint.GetComponentInParent<Pipe>();

            // A used one-time pipe refuses the object, which stays inside and is retried every
            // frame.
            if (p.oneTime && p.Used)
            {
                return;
            }
            
            p.EnterPipe(pipeObject.actualGameObject, endPoint.End, gameObject);

            // For cats, the PipeObject's representation is destroyed once the next pipe is
            // entered.
            if (pipeObject.actualGameObject.GetComponentInParent<CatPartManager>())
            {
                Destroy(pipeObject.representation);
            }

            // The cooldown is removed at the object's index before the object itself is removed,
            // keeping the two lists aligned.
            pipeObjectCooldowns.RemoveAt(pipeObjectsInside.IndexOf(pipeObject));
            pipeObjectsInside.Remove(pipeObject);
        }
    }
}
