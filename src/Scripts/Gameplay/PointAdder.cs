/*
 * Places clickable "add point" handles on the parent Shape. A press on one inserts a new vertex.
 * Each frame Update positions a handle by its index in the shape's PointAdders list. In a closed
 * shape it sits at the midpoint of an edge. In line mode it sits beyond either end, or between
 * points. When pressed, the handle calls InsertNewPoint at the matching index, wrapped in the
 * shape's update-start and update-end reports. The handle also listens to ShapeUpdatedAction, so
 * it hides itself and turns off its collider once the shape reaches its maximum point count.
 */
using UnityEngine;

namespace PolyMap
{
    public class PointAdder : MonoBehaviour
    {
        /// <summary>
        /// Smaller than Point's 0.06, so the add handles look smaller than the vertices at any
        /// zoom.
        /// </summary>
        private float scaleMultiplier = 0.04f;
        Shape parentShape;

        private void Start()
        {
            if (PolyHelper.UsingTouchControls)
            {
                scaleMultiplier *= 1.50f;
            }
        }

        private void OnEnable()
        {
            // The parent is looked up here rather than in Start because OnEnable runs first, and
            // the subscription needs the shape. Unsubscribing in OnDisable stops handlers from
            // piling up over repeated enables.
            parentShape = GetComponentInParent<Shape>();
            parentShape.ShapeUpdatedAction += UpdatePointAdderVisibility;
            UpdatePointAdderVisibility();
        }

        private void OnDisable()
        {
            parentShape.ShapeUpdatedAction -= UpdatePointAdderVisibility;
        }

        private void Update()
        {
            transform.localScale = Vector3.one * Camera.main.orthographicSize * scaleMultiplier;

            // In line mode, the first adder sits up and to the left of the first point and
            // prepends (index 0). The last adder sits down and to the right of the last point and
            // appends (index Count).
            if (parentShape.LineMode)
            {
                if (parentShape.PointAdders.IndexOf(this) == 0)
                {
                    transform.localPosition = parentShape.Points[0].transform.localPosition + new Vector3(-1, 1, 0);

                    // A press counts only when this adder is under the pointer and no Point is, so
                    // vertices win over adders.
                    if (PolyHelper.pointerDownThisFrame && PolyHelper.pointAdderInFrontOfPointer == this && !PolyHelper.pointInFrontOfPointer)
                    {
                        CreatePoint(0);
                        return;
                    }
                }
                else if (parentShape.PointAdders.IndexOf(this) == parentShape.PointAdders.Count - 1)
                {
                    transform.localPosition = parentShape.Points[parentShape.Points.Count - 1].transform.localPosition + new Vector3(1, -1, 0);

                    if (PolyHelper.pointerDownThisFrame && PolyHelper.pointAdderInFrontOfPointer == this && !PolyHelper.pointInFrontOfPointer)
                    {
                        CreatePoint(parentShape.Points.Count);
                        return;
                    }
                }
                else
                {
                    int pointToLerpTo = parentShape.PointAdders.IndexOf(this) + 1;
                    if (pointToLerpTo >= parentShape.PointAdders.Count)
                    {
                        pointToLerpTo = 0;
                    }

                    // If either Points lookup throws, the handle falls back to the midpoint of
                    // points 0 and 1 and inserts at index 1.
                    try
                    {
                        transform.localPosition = Vector3.Lerp(parentShape.Points[parentShape.PointAdders.IndexOf(this)].storableData.position, parentShape.Points[pointToLerpTo].storableData.position, 0.5f);
                    }
                    catch
                    {
                        transform.localPosition = Vector3.Lerp(parentShape.Points[0].storableData.position, parentShape.Points[1].storableData.position, 0.5f);
                        pointToLerpTo = 1;
                    }

                    if (PolyHelper.pointerDownThisFrame && PolyHelper.pointAdderInFrontOfPointer == this && !PolyHelper.pointInFrontOfPointer)
                    {
                        CreatePoint(pointToLerpTo);
                        return;
                    }
                }
            }
            else
            {
                // In a closed shape, adder i sits between Points[i] and Points[i+1], and the last
                // adder wraps to Points[0]. With 4 points, adder 3 lerps points 3 and 0 and
                // inserts at index 0. That is the closing edge.
                int pointToLerpTo = 0;
                if (parentShape.PointAdders.IndexOf(this) == parentShape.PointAdders.Count - 1)
                {
                    pointToLerpTo = 0;
                }
                else
                {
                    pointToLerpTo = parentShape.PointAdders.IndexOf(this) + 1;
                }

                transform.localPosition = Vector3.Lerp(parentShape.Points[parentShape.PointAdders.IndexOf(this)].storableData.position, parentShape.Points[pointToLerpTo].storableData.position, 0.5f);

                if (PolyHelper.pointerDownThisFrame && PolyHelper.pointAdderInFrontOfPointer == this && !PolyHelper.pointInFrontOfPointer)
                {
                    CreatePoint(pointToLerpTo);
                }
            }
        }

        void UpdatePointAdderVisibility()
        {
            //Are there more points than the designated maximum?
            if (parentShape.GetMaximumPointAmount() != -1 && parentShape.Points.Count >= parentShape.GetMaximumPointAmount())
            {
                GetComponent<Collider2D>().enabled = false;
                GetComponent<SpriteRenderer>().enabled = false;
            }
            else
            {
                GetComponent<Collider2D>().enabled = true;
                GetComponent<SpriteRenderer>().enabled = true;
            }
        }

        /// <summary>
        /// Wraps the insertion in the same start and end reports that a Point drag uses, so the
        /// shape treats it as one update.
        /// </summary>
        void CreatePoint(int index)
        {
            parentShape.ReportShapeUpdateStart();

            parentShape.InsertNewPoint(index);

            parentShape.ReportShapeUpdateEnd();
        }
    }
}
