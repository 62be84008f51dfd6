/*
 * Turns a vertex of the parent Shape into a handle that the pointer can drag, curve and delete.
 * Each frame Update resizes the handle to match the camera zoom. When the pointer is pressed on
 * the handle it starts a drag. While dragging it moves to the pointer, snapping either to the grid
 * or to other points' axes, and makes the shape rebuild. Releasing the pointer ends the drag.
 * SetMoving is the single switch for dragging. It pairs the shape's update-start and update-end
 * reports and blocks item movement for as long as a drag lasts. Update also copies the local
 * position into storableData every frame, so the stored data always follows the handle.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PolyMap
{
    public class Point : MonoBehaviour
    {
        static Camera mainCamera;

        /// <summary>
        /// Base handle size as a fraction of the camera's orthographic size. At size 5 this gives a
        /// scale of 0.3, and 0.45 once Start raises it for touch.
        /// </summary>
        private float scaleMultiplier = 0.06f;
        private float touchMovementStartSensitivity = 0.025f;
        /// <summary>
        /// Seconds a touch must be held, without moving, before the curve toggles.
        /// </summary>
        private float touchCurveToggleDuration = 0.4f;
        /// <summary>
        /// Snap distance as a fraction of the orthographic size. At size 10 a point within 0.25
        /// world units of another point's x or y snaps to it.
        /// </summary>
        static float lockRange = 0.025f;

        /// <summary>
        /// The part of a point that is kept: its local position and whether the corner is curved.
        /// </summary>
        [System.Serializable]
        public struct StorableData
        {
            public Vector2 position;
            public bool curved;
        }

        public StorableData storableData;
        private bool moving;

        Shape parentShape;

        /// <summary>
        /// Per-press flags, cleared on each new pointer press. They limit a long press to one curve
        /// toggle and cancel the toggle once the finger has moved.
        /// </summary>
        bool hasEditedCurveWithTouch;
        bool touchMoved;

        [SerializeField]
        Mesh lockGuideMesh;
        [SerializeField]
        Material lockGuideMaterial;

        internal bool Moving 
        {
            get{ return moving; }
        }

        private void Start()
        {
            if ( ! mainCamera)
            {
                mainCamera = Camera.main;
            }

            parentShape = GetComponentInParent<Shape>();

            //If we're on a touchscreen device, make the points bigger
            if (PolyHelper.UsingTouchControls)
            {
                scaleMultiplier *= 1.50f;
            }
        }

        private void Update()
        {
            // Scaling by the orthographic size keeps the handle the same size on screen at any
            // zoom level.
            transform.localScale = Vector3.one * PolyHelper.MainCamera.orthographicSize * scaleMultiplier;

            //Reset the check for editing the curve
            if (PolyHelper.pointerDownThisFrame)
            {
                hasEditedCurveWithTouch = false;
                touchMoved = false;
            }

            // Pressing, curving and toggling apply only to the point PolyHelper reports under the
            // pointer.
            if (PolyHelper.pointInFrontOfPointer == this)
            {
                if (PolyHelper.pointerDownThisFrame)
                {
                    SetMoving(true);
                }

                if (parentShape && parentShape.allowCurvedPoints)
                {
                    if (PolyHelper.UsingTouchControls && Input.touchCount > 0)
                    {
                        if (!touchMoved)
                        {
                            //Check for minimum movement difference
                            touchMoved = Input.GetTouch(0).phase == TouchPhase.Moved && Vector2.Distance(Input.GetTouch(0).position, PolyHelper.pointerPositionLastPointerDown) > 5f;
                        }
                             
                        // The toggle happens once per press: after 0.4 s held, with no movement,
                        // and not already done during this press.
                        if (PolyHelper.pointerHeldDownDuration >= touchCurveToggleDuration && !touchMoved && !hasEditedCurveWithTouch)
                        {
                            //Check if the point isn't an end point in line mode. If it is, skip
                            if ( ! (parentShape.LineMode && (parentShape.Points.IndexOf(this) == 0 || parentShape.Points.IndexOf(this) == parentShape.Points.Count - 1)))
                            {
                                storableData.curved = !storableData.curved;
                                parentShape.UpdateShape(true);
                                hasEditedCurveWithTouch = true;
                            }
                        }
                    }
                    else
                    {
                        if (Input.GetKeyDown(KeyCode.E))
                        {
                            //Check if the point isn't an end point in line mode. If it is, skip
                            if ( ! (parentShape.LineMode && (parentShape.Points.IndexOf(this) == 0 || parentShape.Points.IndexOf(this) == parentShape.Points.Count - 1)))
                            {
                                storableData.curved = !storableData.curved;
                                parentShape.UpdateShape(true);
                            }
                        }
                    }
                }
                else
                {
                    // If the shape does not allow curves, the flag is forced off. A point cannot
                    // stay curved after being hovered.
                    storableData.curved = false;
                }
            }

            if (moving)
            {
                if (ItemManager.lockingToGrid)
                {
                    //Draw some faint lines for the lock guides
                    float guideThickness = 1;
                    float guideLength = PolyHelper.MainCamera.orthographicSize * 0.005f;
                    int guideStartEndLength = 6;

                    // Grid lock overrides axis snapping, and the point jumps to the pointer
                    // position rounded by PolyHelper.
                    transform.position = PolyHelper.roundedPointerPositionInWorldSpace;

                    // Each loop runs from the rounded coordinate minus 5 to plus 5. That gives 11
                    // by 11 grid intersections, each drawn as a small cross two meshes wide.
                    for (int x = (Mathf.RoundToInt(transform.position.x) - guideStartEndLength) + 1; x < Mathf.RoundToInt(transform.position.x) + guideStartEndLength; x++)
                    {
                        for (int y = (Mathf.RoundToInt(transform.position.y) - guideStartEndLength) + 1; y < Mathf.RoundToInt(transform.position.y) + guideStartEndLength; y++)
                        {
                            // The scales set a thin strip one unit long. The first matrix is
                            // narrow in x and so draws a vertical tick; the second draws a
                            // horizontal one.
                            Matrix4x4 horizontalMatrix = Matrix4x4.TRS(new Vector3(x, y, -5), Quaternion.identity, new Vector3(guideLength, guideThickness, 1));
                            Matrix4x4 verticalMatrix = Matrix4x4.TRS(new Vector3(x, y, -5), Quaternion.identity, new Vector3(guideThickness, guideLength, 1));
                            Graphics.DrawMesh(lockGuideMesh, horizontalMatrix, lockGuideMaterial, 0, null, 0, null, false, false, false);
                            Graphics.DrawMesh(lockGuideMesh, verticalMatrix, lockGuideMaterial, 0, null, 0, null, false, false, false);
                        }
                    }
                }
                else
                {
                    Vector3 moveToPosition = PolyHelper.pointerPositionInWorldSpace;

                    // Holding either Shift key turns off snapping to other points, and the point
                    // simply follows the pointer.
                    if ( ! Input.GetKey(KeyCode.LeftShift) &&
                        ! Input.GetKey(KeyCode.RightShift))
                    {
                        List<float> shownGuideX = new List<float>();
                        List<float> shownGuideY = new List<float>();

                        //Is this point close to another X or Y?
                        parentShape.Points.ForEach(point => {
                            if (point != this)
                            {
                                bool xInRange = (Mathf.Abs(PolyHelper.pointerPositionInWorldSpace.x - point.transform.position.x) <= lockRange * PolyHelper.MainCamera.orthographicSize);
                                bool yInRange = (Mathf.Abs(PolyHelper.pointerPositionInWorldSpace.y - point.transform.position.y) <= lockRange * PolyHelper.MainCamera.orthographicSize);

                                //Draw some faint lines for the lock guides
                                float guideThickness = PolyHelper.MainCamera.orthographicSize * 12;
                                float guideLength = PolyHelper.MainCamera.orthographicSize * 0.005f;

                                // The lists track coordinates already drawn, so points sharing an
                                // x or y draw each guide line only once.
                                if ( ! shownGuideX.Contains(point.transform.position.x))
                                {
                                    Matrix4x4 horizontalMatrix = Matrix4x4.TRS(point.transform.position - new Vector3(0, 0, -5), Quaternion.identity, new Vector3(guideLength, guideThickness, 1));
                                    Graphics.DrawMesh(lockGuideMesh, horizontalMatrix, lockGuideMaterial, 0, null, 0, null, false, false, false);
                                    shownGuideX.Add(point.transform.position.x);
                                }

                                if ( ! shownGuideY.Contains(point.transform.position.y))
                                {
                                    Matrix4x4 verticalMatrix = Matrix4x4.TRS(point.transform.position - new Vector3(0, 0, -5), Quaternion.identity, new Vector3(guideThickness, guideLength, 1));
                                    Graphics.DrawMesh(lockGuideMesh, verticalMatrix, lockGuideMaterial, 0, null, 0, null, false, false, false);
                                    shownGuideY.Add(point.transform.position.y);
                                }

                                // Inside the ForEach lambda this return only skips to the next
                                // point. A point close on both axes gives no snap, so the dragged
                                // point is not pulled exactly onto it.
                                if (xInRange && yInRange)
                                {
                                    return;
                                }

                                if (xInRange)
                                {
                                    moveToPosition.x = point.transform.position.x;
                                }

                                if (yInRange)
                                {
                                    moveToPosition.y = point.transform.position.y;
                                }
                            }
                        });
                    }

                    transform.position = moveToPosition;
                }

                // The shape is rebuilt every frame of a drag, whichever placement branch ran.
                parentShape.UpdateShape(true);
            }

            // A drag ends on mouse-up or when a single touch lifts, whether or not the pointer is
            // still over this point.
            if (Input.GetMouseButtonUp(0) || (Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Ended))
            {
                if (moving)
                {
                    SetMoving(false);
                }
            }

            if (PolyHelper.UsingTouchControls)
            {
                if (Input.touchCount == 1)
                {
                    if (Input.GetTouch(0).phase == TouchPhase.Ended)
                    {
                        //Double tapping deletes the point
                        if (Time.time - PolyHelper.lastPointerUpTime <= 0.3f && PolyHelper.pointerHeldDownDuration < 0.3f && 
                            PolyHelper.pointInFrontOfPointer == this)
                        {
                            parentShape.DeletePoint(this);
                        }
                    }
                }
            }
            else
            {
                // On non-touch input, right-clicking the point deletes it.
                if (Input.GetMouseButtonDown(1) && PolyHelper.pointInFrontOfPointer == this)
                {
                    parentShape.DeletePoint(this);
                }
            }

            // Runs every frame, so the stored position stays in step with the transform.
            // PointAdder reads this stored position for its midpoints.
            storableData.position = transform.localPosition;
        }

        /// <summary>
        /// If the point is disabled during a drag, the drag is ended here. Item movement comes back
        /// on and the shape update-end report still fires.
        /// </summary>
        private void OnDisable()
        {
            if (moving)
            {
                SetMoving(false);
            }
        }

        /// <summary>
        /// Sets the drag flag, blocks ItemManager item movement while dragging, and reports the
        /// start or end of the shape update. The null-conditional calls skip the reports if no
        /// parent Shape was found.
        /// </summary>
        internal void SetMoving(bool setTo)
        {
            moving = setTo;
            ItemManager.allowItemMovement = !setTo;

            if (setTo)
            {
                parentShape?.ReportShapeUpdateStart();
            }
            else
            {
                parentShape?.ReportShapeUpdateEnd();
            }
        }
    }
}
