/*
 * Copies a polygon collider's paths and an edge collider's points one second after Start and after
 * each map load, then simplifies them with the Douglas-Peucker method at the given tolerance.
 * Optimize writes back either the copies unchanged, when tolerance is zero or less, or their
 * reduced forms. DouglasPeuckerReduction keeps both endpoints and hands the span to the recursive
 * helper, which splits at the point farthest from the current chord as measured by
 * PerpendicularDistance. The optimized flag lets only the first completed pass change the
 * colliders.
 */
using System.Collections;
using System.Collections.Generic;
using PolyMap;
using UnityEngine;

public class ColliderOptimizer : MonoBehaviour
{
    [SerializeField] private PolygonCollider2D polyCollider;
    [SerializeField] private EdgeCollider2D edgeCollider;
    /// <summary>
    /// Set at the end of the first pass, so later map loads leave the colliders as they are.
    /// </summary>
    private bool optimized = false;
    /// <summary>
    /// Keeps Optimize from running before the coroutine has copied the collider data.
    /// </summary>
    private bool originalsSet = false;
    private List<List<Vector2>> originalPolygonPaths = new List<List<Vector2>>();
    private List<Vector2> originalEdgePath = new List<Vector2>();
    /// <summary>
    /// Largest distance, in the colliders' path units, that a dropped point may lie from its kept
    /// segment; zero or less keeps every point.
    /// </summary>
    public double tolerance;
    /// <summary>
    /// When set, the edge collider takes path 0 of the polygon collider instead of its own points,
    /// so polyCollider must be assigned.
    /// </summary>
    [SerializeField] private bool edgeColliderUsePolyColliderPath = false;

    private void Awake()
    {
        MapManager.PolyMapLoadedAction += (mapName) =>
        {
            RoomLoaded();
        };
    }

    private void Start()
    {
        RoomLoaded();
    }

    private void RoomLoaded() // Called after everything happens so it actually optimizes the colliders
    {
        // Unity's bool test is false once the component is destroyed, which keeps a late map event
        // from starting a coroutine on it.
        if (!this) return;
        StartCoroutine(RoomLoadedCoroutine());
    }

    private IEnumerator RoomLoadedCoroutine()
    {
        // The copies are taken one second later, so any path changes made during that second are
        // included.
        yield return new WaitForSeconds(1);

        if (polyCollider)
        {
            for (int i = 0; i < polyCollider.pathCount; ++i)
            {
                List<Vector2> points = new List<Vector2>(polyCollider.GetPath(i));
                originalPolygonPaths.Add(points);
            }
        }
        if (edgeCollider)
        {
            originalEdgePath = new List<Vector2>(edgeCollider.points);
        }

        originalsSet = true;

        Optimize();
    }

    private void Optimize()
    {
        if (!this) return;
        if (optimized || !originalsSet) return;

        if (polyCollider)
        {
            if (tolerance <= 0)
            {
                for (int i = 0; i < originalPolygonPaths.Count; ++i)
                {
                    List<Vector2> points = originalPolygonPaths[i];
                    polyCollider.SetPath(i, points.ToArray());
                }
            }
            else
            {
                for (int i = 0; i < originalPolygonPaths.Count; ++i)
                {
                    List<Vector2> points = originalPolygonPaths[i];
                    // The path's first point is used as the origin; distance to a chord does not
                    // change under translation, so adding the offset back gives the same reduced
                    // shape in place.
                    Vector2 lowestPoint = points[0];
                    for (int j = 0; j < points.Count; ++j)
                    {
                        // This shifts the stored copy in place, which happens only in the single
                        // pass before optimized is set.
                        points[j] -= lowestPoint;
                    }
                    points = DouglasPeuckerReduction(points, tolerance);

                    for (int j = 0; j < points.Count; ++j)
                    {
                        points[j] += lowestPoint;
                    }
                    polyCollider.SetPath(i, points.ToArray());
                }
            }
        }

        if (edgeCollider)
        {
            if (edgeColliderUsePolyColliderPath)
            {
                // Read after the polygon step above, so it gets the reduced path when tolerance is
                // positive.
                edgeCollider.points = polyCollider.GetPath(0);
            }
            else if (tolerance <= 0)
            {
                edgeCollider.points = originalEdgePath.ToArray();
            }
            else
            {
                edgeCollider.points = DouglasPeuckerReduction(new List<Vector2>(originalEdgePath), tolerance).ToArray();
            }
        }

        optimized = true;
    }

    public static List<Vector2> DouglasPeuckerReduction
           (List<Vector2> Points, double Tolerance)
    {
        // Fewer than three points cannot be reduced, and the same list, or null, is returned.
        if (Points == null || Points.Count < 3)
            return Points;

        int firstPoint = 0 ;
        int lastPoint = Points.Count - 1;
        List<int> pointIndexsToKeep = new List<int>();

        //Add the first and last index to the keepers
        pointIndexsToKeep.Add(firstPoint);
        // The original last index is kept even if lastPoint is moved back below.
        pointIndexsToKeep.Add(lastPoint);

        //The first and the last point cannot be the same
        while (Points[firstPoint].Equals(Points[lastPoint]))
        {
            // For a closed path whose last point repeats the first, the chord would have zero
            // length; stepping back gives the recursion a real segment.
            lastPoint--;
        }

        DouglasPeuckerReductionRecursive(Points, firstPoint, lastPoint,
        Tolerance, ref pointIndexsToKeep);

        List<Vector2> returnPoints = new List<Vector2>();
        // Indices are added in split order, not path order, so sorting restores the path's point
        // order.
        pointIndexsToKeep.Sort();
        foreach (int index in pointIndexsToKeep)
        {
            returnPoints.Add(Points[index]);
        }


        return returnPoints;
    }

    /// <summary>
    /// Finds the index from firstPoint up to lastPoint - 1 that lies farthest from the chord; if
    /// that distance exceeds tolerance, the index is kept and both halves are handled the same way,
    /// otherwise every interior point of the span is dropped.
    /// </summary>
    private static void DouglasPeuckerReductionRecursive(List<Vector2> points, int firstPoint, int lastPoint, double tolerance, ref List<int> pointIndexsToKeep)
    {
        double maxDistance = 0;
        int indexFarthest = 0;

        for (int index = firstPoint; index < lastPoint; index++)
        {
            double distance = PerpendicularDistance
                (points[firstPoint], points[lastPoint], points[index]);
            if (distance > maxDistance)
            {
                maxDistance = distance;
                indexFarthest = index;
            }
        }

        // With tolerance 1 and a chord from (0,0) to (4,0), a point at (2,3) lies 3 away, so it is
        // kept and the spans on either side of it are checked next.
        if (maxDistance > tolerance && indexFarthest != 0)
        {
            //Add the largest point that exceeds the tolerance
            pointIndexsToKeep.Add(indexFarthest);

            DouglasPeuckerReductionRecursive(points, firstPoint, indexFarthest, tolerance, ref pointIndexsToKeep);
            DouglasPeuckerReductionRecursive(points, indexFarthest, lastPoint, tolerance, ref pointIndexsToKeep);
        }
    }

    /// <summary>
    /// Gets the distance from Point to the line through Point1 and Point2 as twice the triangle's
    /// area over its base; for (0,0), (4,0) and (2,3) the area is 6 and the base 4, giving 3.
    /// </summary>
    public static double PerpendicularDistance
       (Vector2 Point1, Vector2 Point2, Vector2 Point)
    {
        //Area = |(1/2)(x1y2 + x2y3 + x3y1 - x2y1 - x3y2 - x1y3)|   *Area of triangle
        //Base = v((x1-x2)²+(y1-y2)²)                               *Base of Triangle*
        //Area = .5*Base*H                                          *Solve for height
        //Height = Area/.5/Base
        double area = System.Math.Abs(.5f * (Point1.x * Point2.y + Point2.x * Point.y + Point.x * Point1.y - Point2.x * Point1.y - Point.x * Point2.y - Point1.x * Point.y));
        double bottom = System.Math.Sqrt(Mathf.Pow(Point1.x - Point2.x, 2) + System.Math.Pow(Point1.y - Point2.y, 2));
        return area / bottom * 2;

    }

}
