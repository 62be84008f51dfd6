/*
 * Keeps an ordered list of Point children, with PointAdder children alongside, and rebuilds an
 * outline from them whenever UpdateShape runs. Each curved point becomes sampled curve positions,
 * and the result feeds line renderers, polygon and edge colliders, triangulated meshes, line-end
 * and corner decorations, and objects repeated along the outline. Awake links the Item's creation,
 * selection, state and move events to point loading, point visibility and rebuilds. Start creates
 * points from the saved pointData and waits for enough points before the first rebuild. Line mode
 * treats the points as an open line; otherwise they form a closed polygon.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PolyMap
{
    public class Shape : MonoBehaviour
    {
        /// <summary>
        /// Fetched from the same GameObject in Awake, where its events are subscribed at once, so
        /// an Item component must be present or Awake throws a NullReferenceException.
        /// </summary>
        Item item;

        /// <summary>
        /// Start and End are raised by ReportShapeUpdateStart and ReportShapeUpdateEnd, which
        /// DeletePoint calls around a removal; ShapeUpdatedAction is raised at the end of every
        /// UpdateShape.
        /// </summary>
        public Action ShapeUpdateStartAction;
        public Action ShapeUpdatedAction;
        public Action ShapeUpdateEndAction;

        [IgnoreWhenSaving, SerializeField]
        private bool keepAtOrigin = true;
        [IgnoreWhenSaving, SerializeField]
        List<Vector2> customDefaultPoints = new List<Vector2>();
        /// <summary>
        /// Decorations placed on the interior points of a line. UpdateShape destroys all of them
        /// whenever their count differs from Points.Count - 2.
        /// </summary>
        public List<GameObject> cornerObjects { get; private set; } = new List<GameObject>();
        [IgnoreWhenSaving, SerializeField]
        private float repeatObjectSpawnChance = 1;
        [IgnoreWhenSaving, SerializeField]
        private float repeatDistance = 1;
        /// <summary>
        /// World-distance step between samples along each segment; UpdateRepeatableObjects divides
        /// it by the segment length to get the lerp increment.
        /// </summary>
        [IgnoreWhenSaving, SerializeField]
        private float repeatLineLerpAccuracy = 0.1f;
        [IgnoreWhenSaving, SerializeField]
        private bool rotateRepeatObjectAccordingToAngle = true;
        /// <summary>
        /// Destroyed and recreated on every rebuild, never updated in place.
        /// </summary>
        [IgnoreWhenSaving] public List<GameObject> RepeatingObjects { get; private set; } = new List<GameObject>();

        /// <summary>
        /// List order is outline order. CreatePoint and InsertNewPoint add one PointAdder per
        /// point, and Start adds two extra adders in line mode.
        /// </summary>
        public List<Point> Points { get; } = new List<Point>();
        public List<PointAdder> PointAdders { get; } = new List<PointAdder>();

        [IgnoreWhenSaving] public bool allowCurvedPoints = true;
        /// <summary>
        /// Step of the curve parameter for curved points. 0.05 samples t = 0.05 up to about 0.95,
        /// which gives roughly 19 positions per curved point; float accumulation can shift the last
        /// sample.
        /// </summary>
        private float curvedSideAccuracy = 0.05f;

        /// <summary>
        /// Filled from saved data before Start reads it. UpdateShape clears and refills it from the
        /// points when asked to, and it is passed to the ItemManager shape events.
        /// </summary>
        public List<Point.StorableData> pointData;

        [IgnoreWhenSaving, SerializeField]
        private bool lineMode;
        public bool LineMode { get => lineMode; }

        [IgnoreWhenSaving, SerializeField]
        private bool mirrorTwoPointLine;
        public bool MirrorTwoPointLine { get => mirrorTwoPointLine; set => mirrorTwoPointLine = value; }

        public bool KeepAtOrigin { get => keepAtOrigin; }

        [IgnoreWhenSaving, SerializeField]
        private bool keepAnglesStraight;
        public bool KeepAnglesStraight { get => keepAnglesStraight; }

        [IgnoreWhenSaving, SerializeField]
        private GameObject startPointObjectPrefab = null;
        [IgnoreWhenSaving, SerializeField]
        private GameObject endPointObjectPrefab = null;
        [IgnoreWhenSaving, SerializeField]
        private GameObject cornerObjectPrefab = null;
        [IgnoreWhenSaving, SerializeField]
        private bool useStraightAngleRotationOnCornerObjects;
        
        public GameObject startPointObject { get; private set; }
        public GameObject endPointObject { get; private set; }

        public GameObject RepeatObject { get => repeatObject; set => repeatObject = value; }
        public float RepeatObjectSpawnChance { get => repeatObjectSpawnChance; set => repeatObjectSpawnChance = value; }
        public float RepeatDistance { get => repeatDistance; set => repeatDistance = value; }
        [IgnoreWhenSaving, SerializeField]
        private GameObject repeatObject = null;
        [IgnoreWhenSaving, SerializeField]
        private bool repeatRegardlessOfEditState;

        /// <summary>
        /// -1 means no limit. Once the limit is reached, CreatePoint and InsertNewPoint return
        /// without adding anything.
        /// </summary>
        [IgnoreWhenSaving, SerializeField]
        private int maximumPointAmount = -1;

        #region Prefabs
        [IgnoreWhenSaving, SerializeField]
        private GameObject pointPrefab = null;
        [IgnoreWhenSaving, SerializeField]
        private GameObject pointAdderPrefab = null;
        #endregion

        #region Renderers, Meshes & Colliders
        [IgnoreWhenSaving, SerializeField]
        private List<LineRenderer> lineRenderers = new List<LineRenderer>();
        [IgnoreWhenSaving, SerializeField]
        private List<MeshFilter> meshFilters = new List<MeshFilter>();
        [IgnoreWhenSaving, SerializeField]
        private List<PolygonCollider2D> polyColliders = new List<PolygonCollider2D>();
        [IgnoreWhenSaving, SerializeField]
        private List<EdgeCollider2D> edgeColliders = new List<EdgeCollider2D>();
        [IgnoreWhenSaving, SerializeField]
        private MeshRenderer optimizationMeshRenderer = null;
        #endregion

        public int GetMaximumPointAmount()
        {
            return maximumPointAmount;
        }

        private void Awake()
        {
            item = GetComponent<Item>();

            if (!lineMode)
            {
                if (polyColliders.Count < 1) Debug.LogWarning("[PolyMap] Shape must have at least one 2D Polygon Collider. If you don't want the collider to be active during gameplay, you can add it to componentsToDisableInPlayMode.");
            }
            else
            {
                if (edgeColliders.Count < 1) Debug.LogWarning("[PolyMap] Shape must have at least one 2D Edge Collider when running in line mode. If you don't want the collider to be active during gameplay, you can add it to componentsToDisableInPlayMode.");
            }

            // Subscription order sets invocation order. On deselect, points are hidden before
            // UpdateShape runs, and UpdateRepeatableObjects only spawns when the first point is
            // inactive, so repeated objects appear after deselection.
            item.ItemCreatedFromButtonAction += LoadDefaultPoints;
            item.StateChangedAction += SetPointState;
            item.ItemSelectedAction += ActivatePoints;
            item.ItemDeselectedAction += DeactivatePoints;
            item.ItemDeselectedAction += UpdateShape;

            // The move argument is discarded; the outline is rebuilt on every move notification.
            item.ItemMovedAction += (_) => UpdateShape(); 
            // MoveShapeToOrigin is subscribed before UpdateShape, so the rebuild sees points that
            // already include the transform offset.
            item.ItemMoveFinishAction += MoveShapeToOrigin;
            item.ItemMoveFinishAction += UpdateShape;
        }

        /// <summary>
        /// Runs as a coroutine so it can wait for points that may arrive after Start begins.
        /// </summary>
        private IEnumerator Start()
        {
            // updateStorableData is false because UpdateShape(true) would clear and refill
            // pointData while this loop is still reading it. Each call still rebuilds the shape,
            // using the points created so far.
            for (int i = 0; i < pointData.Count; i++)
            {
                CreatePoint(pointData[i], false);
            }

            if (lineMode)
            {
                PointAdders.Add(Instantiate(pointAdderPrefab, transform).GetComponent<PointAdder>());
                PointAdders.Add(Instantiate(pointAdderPrefab, transform).GetComponent<PointAdder>());

                if (startPointObjectPrefab)
                {
                    // Indexing Points[0] and Points[Count-1] assumes at least one point already
                    // exists at this moment.
                    startPointObject = Instantiate(startPointObjectPrefab, Points[0].transform.position, Quaternion.identity);
                    startPointObject.transform.SetParent(transform);
                }

                if (endPointObjectPrefab)
                {
                    endPointObject = Instantiate(endPointObjectPrefab, Points[Points.Count-1].transform.position, Quaternion.identity);
                    endPointObject.transform.SetParent(transform);
                }
            }

            // Points and adders stay hidden until the item is selected.
            SetAllPoints(false);

            int minPointCount;
            if (lineMode) minPointCount = 2;
            else minPointCount = 3;

            // Defers the first rebuild until a line has 2 points or a polygon has 3.
            yield return new WaitUntil(() => Points.Count >= minPointCount);

            UpdateShape();

            // Visibility polling every 0.1 s is started only when no GameObject with this name
            // exists at startup.
            if (!GameObject.Find("Room Editor UI")) {
                InvokeRepeating (nameof(UpdateMeshVisibility), 0.1f, 0.1f);
            }

            if (keepAtOrigin)
            {
                // Waiting for the end of the frame lets other start-up placement settle before the
                // transform offset is folded into the points.
                yield return new WaitForEndOfFrame();

                MoveShapeToOrigin();
                UpdateShape();
            }
        }

        /// <summary>
        /// Shows the optimization mesh only while the camera is near it. Bounds.Expand(70) grows
        /// the size by 70, so 35 units on each side. For example, a mesh spanning x 0 to 10 stays
        /// visible for camera x between -35 and 45.
        /// </summary>
        private void UpdateMeshVisibility() {
            if (!optimizationMeshRenderer) return;

            Bounds bounds = optimizationMeshRenderer.bounds;
            bounds.Expand(70);

            // The camera's z is dropped, and the point converts back to a Vector3 with z = 0 in
            // Contains, so the expanded bounds must also cover z = 0.
            Vector2 pos = new Vector3(PolyHelper.MainCamera.transform.position.x, PolyHelper.MainCamera.transform.position.y);

            if (bounds.Contains(pos)) {
                optimizationMeshRenderer.enabled = true;
            } else {
                optimizationMeshRenderer.enabled = false;
            }
        }

        /// <summary>
        /// Only the Play state is handled; any other state leaves point visibility as it is.
        /// </summary>
        private void SetPointState(State state)
        {
            if (state == State.Play)
            {
                //If point activation is needed in another way in playmode, but make editmode independent
                DeactivatePoints();
                return;
            }
        }

        private void ActivatePoints() { SetAllPoints(true); }
        private void DeactivatePoints() { SetAllPoints(false); }

        private void SetAllPoints(bool setTo)
        {
            Points.ForEach(point => point.gameObject.SetActive(setTo));
            PointAdders.ForEach(pointAdder => pointAdder.gameObject.SetActive(setTo));
        }

        /// <summary>
        /// Appends a point and one adder and places the point at the stored position in local
        /// space. updateStorableData is forwarded to UpdateShape, and with updateShape false no
        /// rebuild happens, so callers creating several points can rebuild once afterwards.
        /// </summary>
        internal void CreatePoint(Point.StorableData pointData, bool updateStorableData = true, bool updateShape = true)
        {
            if (maximumPointAmount != -1 && Points.Count >= maximumPointAmount) return;

            Point point = Instantiate(pointPrefab, transform).GetComponent<Point>();
            Points.Add(point);

            PointAdders.Add(Instantiate(pointAdderPrefab, transform).GetComponent<PointAdder>());

            point.transform.localPosition = pointData.position;
            point.storableData = pointData;

            if (updateShape) UpdateShape(updateStorableData);
        }

        /// <summary>
        /// Inserts the point and its adder at the same index, so the index must lie between 0 and
        /// Points.Count. The new point starts at the pointer's world position and is marked as
        /// moving.
        /// </summary>
        internal void InsertNewPoint(int insertTo)
        {
            if (maximumPointAmount != -1 && Points.Count >= maximumPointAmount) return;

            Point point = Instantiate(pointPrefab, transform).GetComponent<Point>();
            Points.Insert(insertTo, point);

            PointAdders.Insert(insertTo, Instantiate(pointAdderPrefab, transform).GetComponent<PointAdder>());

            point.transform.position = PolyHelper.pointerPositionInWorldSpace;
            point.SetMoving(true);

            UpdateShape();
        }

        /// <summary>
        /// Does nothing if the shape is already at its minimum (2 points for a line, 3 for a
        /// polygon) or if the point does not belong to this shape. The removal is bracketed by
        /// update-start and update-end reports.
        /// </summary>
        internal void DeletePoint(Point point)
        {
            int minimumAmount;
            if (lineMode) minimumAmount = 2;
            else minimumAmount = 3;

            if (Points.Count > minimumAmount)
            {
                if (Points.Contains(point))
                {
                    ReportShapeUpdateStart();

                    int pointIndex = Points.IndexOf(point);
                    
                    if (!lineMode)
                    {
                        //As there are as many pointadders as there are points in polymap, removing points causes desync
                        Destroy(PointAdders[pointIndex].gameObject);
                        PointAdders.RemoveAt(pointIndex);
                    }

                    // The point is taken out of the list before UpdateShape runs. Destroy only
                    // takes effect later in the frame, so the rebuild must not see the point.
                    Points.Remove(point);
                    Destroy(point.gameObject);

                    UpdateShape();

                    ReportShapeUpdateEnd();
                }
            }
        }

        /// <summary>
        /// Spawns default points around the world position at the centre of the main camera's
        /// viewport, rounded to whole units when grid locking is on.
        /// </summary>
        public void LoadDefaultPoints()
        {
            Vector2 spawnPoint = Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 0.5f));

            if (ItemManager.lockingToGrid) spawnPoint = new Vector2(Mathf.RoundToInt(spawnPoint.x), Mathf.RoundToInt(spawnPoint.y));

            if (customDefaultPoints.Count == 0)
            {
                // A line gets two points 6 units apart horizontally. A polygon gets a triangle at
                // offsets (-3,-3), (0,3) and (3,-3) from the spawn point.
                if (lineMode)
                {
                    CreatePoint(new Point.StorableData{ position = new Vector2(-3 + spawnPoint.x, spawnPoint.y) }, false, false);
                    CreatePoint(new Point.StorableData { position = new Vector2(3 + spawnPoint.x, spawnPoint.y) }, false, false);
                } else {
                    CreatePoint(new Point.StorableData { position = new Vector2(-3 + spawnPoint.x, -3 + spawnPoint.y) }, false, false);
                    CreatePoint(new Point.StorableData { position = new Vector2(0 + spawnPoint.x, 3 + spawnPoint.y) }, false, false);
                    CreatePoint(new Point.StorableData { position = new Vector2(3 + spawnPoint.x, -3 + spawnPoint.y) }, false, false);
                }
            }
            else {
                // Custom defaults are used exactly as given, with no offset by the spawn point.
                foreach (Vector2 pointPosition in customDefaultPoints)
                {
                    // No rebuild happens here; Start's wait for the minimum point count then
                    // triggers the first UpdateShape.
                    CreatePoint(new Point.StorableData { position = pointPosition }, false, false);
                }
            }

            // Zeroing the position keeps the local coordinates above aligned with the spawn point
            // relative to the parent.
            transform.position = Vector3.zero;
            SetAllPoints(false);
        }

        /// <summary>
        /// Resizes the point list to match data, then copies each position and curved flag.
        /// Example: with 5 points and 3 entries, the last two points are deleted; with 2 points and
        /// 4 entries, two points are created from data[0] and then overwritten.
        /// </summary>
        public void ReplacePointData(Point.StorableData[] data)
        {
            if (data.Length < Points.Count)
            {
                for (int i = Points.Count - data.Length; i > 0; i--)
                {
                    // Always deletes the last point. DeletePoint refuses to go below the minimum
                    // count, so a shorter array can leave extra points.
                    DeletePoint(Points[Points.Count-1]);
                }
            }

            if (data.Length > Points.Count)
            {
                for (int i = data.Length - Points.Count; i > 0; i--)
                {
                    CreatePoint(data[0], true, false);
                }
            }

            for (int i = 0; i < data.Length; i++)
            {
                Points[i].storableData.position = data[i].position;
                // The data position is applied as a world position to the transform.
                Points[i].transform.position = data[i].position;

                Points[i].storableData.curved = data[i].curved;
            }

            UpdateShape();
        }

        public bool ArePointsBeingMoved()
        {
            foreach (Point point in Points)
            {
                if (point.Moving) return true;
            }

            return false;
        }

        public void ReportShapeUpdateStart()
        {
            ShapeUpdateStartAction?.Invoke();
            // The global ItemManager event also receives the owning item and the current
            // pointData.
            ItemManager.ShapeUpdateStartAction?.Invoke(item, pointData);
        }

        public void ReportShapeUpdateEnd()
        {
            ShapeUpdateEndAction?.Invoke();
            ItemManager.ShapeUpdateEndAction?.Invoke(item, pointData);
        }

        /// <summary>
        /// Averages the stored control-point positions, not the sampled curve positions. Example:
        /// the default triangle (-3,-3), (0,3), (3,-3) gives (0,-1).
        /// </summary>
        public Vector2 GetShapeCenter()
        {
            if (Points.Count == 0) return Vector2.zero;

            Vector2 position = Vector2.zero;
            foreach (Point point in Points)
            {
                position += point.storableData.position;
            }

            position /= Points.Count;

            return position;
        }

        private void UpdateShape()
        {
            UpdateShape(true);
        }

        public void UpdateShape(bool updatePointsInStorableData = true)
        {
            // Straightening and mirroring adjust point transforms before any positions are
            // sampled, so every output below sees the adjusted points.
            if (keepAnglesStraight) MakeAnglesStraight();
            if (mirrorTwoPointLine) CreateTwoPointLineMirror();

            List<Vector2> positions = new List<Vector2>();

            foreach (Point point in Points)
            {
                if (point.storableData.curved)
                {
                    Point previousPoint, nextPoint;

                    // Neighbours wrap around the list in both modes, so the first and last points
                    // use each other.
                    if (Points.IndexOf(point) == 0) previousPoint = Points[Points.Count - 1];
                    else previousPoint = Points[Points.IndexOf(point) - 1];

                    if (Points.IndexOf(point) == Points.Count - 1) nextPoint = Points[0];
                    else nextPoint = Points[Points.IndexOf(point) + 1];

                    Vector3 nextPointPosition = nextPoint.transform.localPosition;
                    // When a neighbour is also curved, the curve ends at the midpoint between the
                    // two points, so adjacent curves meet at a shared join.
                    if (nextPoint.storableData.curved) nextPointPosition = Vector3.Lerp(nextPointPosition, point.transform.localPosition, 0.5f);

                    Vector3 previousPointPosition = previousPoint.transform.localPosition;
                    if (previousPoint.storableData.curved) previousPointPosition = Vector3.Lerp(previousPointPosition, point.transform.localPosition, 0.5f);

                    // Samples strictly between 0 and 1, so the curve's end anchors are not emitted
                    // themselves.
                    for (float i = curvedSideAccuracy; i < 1; i += curvedSideAccuracy)
                    {
                        positions.Add(GetCurvePoint(i, previousPointPosition, point.transform.localPosition, nextPointPosition));
                    }
                }
                else
                {
                    positions.Add(point.transform.localPosition);
                }
            }

            // The line renderer and mesh need Vector3, so each 2D position is widened with z = 0.
            List<Vector3> Vector3s = new List<Vector3>();

            foreach (Vector2 pos in positions)
            {
                Vector3 Vector3Pos = pos;
                Vector3s.Add(Vector3Pos);
            }

            foreach (LineRenderer lineRenderer in lineRenderers)
            {
                if (lineRenderer)
                {
                    lineRenderer.positionCount = 0;
                    lineRenderer.positionCount = Vector3s.Count;
                    lineRenderer.SetPositions(Vector3s.ToArray());
                }
            }

            if (!lineMode)
            {
                foreach (PolygonCollider2D polyCollider in polyColliders)
                {
                    // Only path 0 is replaced; any other collider paths are left unchanged.
                    if (polyCollider) polyCollider.SetPath(0, positions.ToArray());
                }
            }

            foreach (EdgeCollider2D edgeCollider in edgeColliders)
            {
                if (edgeCollider)
                {
                    // Works on a copy so positions stays unchanged for the mesh and repeat logic.
                    // In polygon mode the first position is appended to close the loop.
                    List<Vector2> positions1 = positions.ToList();
                    if (!lineMode) positions1.Add(positions1[0]);
                    edgeCollider.points = positions1.ToArray();
                }
            }

            if (!lineMode)
            {
                foreach (MeshFilter meshFilter in meshFilters)
                {
                    if (meshFilter)
                    {
                        // Vertex order matches positions, so the triangle indices refer directly
                        // to Vector3s. The UVs equal the local positions, so texture coordinates
                        // follow local units.
                        Triangulator triangulator = new Triangulator(positions.ToArray());
                        int[] indices = triangulator.Triangulate();

                        meshFilter.mesh.Clear();
                        meshFilter.mesh.SetVertices(Vector3s);
                        meshFilter.mesh.SetTriangles(new List<int>(indices), 0);
                        meshFilter.mesh.SetUVs(0, positions);

                        meshFilter.mesh.RecalculateNormals();
                        meshFilter.mesh.RecalculateBounds();
                    }
                }
            }

            //Extras for lines
            if (lineMode)
            {
                //Move start and end point objects in place
                if (startPointObject) startPointObject.transform.position = Points[0].transform.position;
                if (endPointObject) endPointObject.transform.position = Points[Points.Count - 1].transform.position;

                //Remove corner point objects if their count doesn't match
                if(cornerObjects.Count != Points.Count - 2)
                {
                    foreach (GameObject cornerObject in cornerObjects)
                    {
                        Destroy(cornerObject);
                    }
                    cornerObjects.Clear();
                }

                for (int i = 1; i < Points.Count-1; i++)
                {
                    bool skipInstantiate = false;
                    foreach (var cornerObject in cornerObjects)
                    {
                        // Matching is by exact world position. A corner whose point moved no
                        // longer matches, so a new object is created for it.
                        if (cornerObject.transform.position == Points[i].transform.position) skipInstantiate = true;
                    }

                    if (cornerObjectPrefab && Points.Count > 2 && !skipInstantiate)
                    {
                        GameObject obj = Instantiate(cornerObjectPrefab, Points[i].transform.position, Quaternion.identity);
                        obj.transform.SetParent(transform);

                        // Each test that matches adds its rotation, so turns add up. Example: a
                        // corner at (0,0) with previous point (1,0) and next point (0,-1) matches
                        // only the third test and turns 90°.
                        if (useStraightAngleRotationOnCornerObjects)
                        {
                            Vector3 pos1 = Points[i-1].transform.position;
                            Vector3 pos2 = Points[i+1].transform.position;

                            if (obj.transform.position.x < pos1.x && obj.transform.position.y < pos2.y || obj.transform.position.x < pos2.x && obj.transform.position.y < pos1.y)
                                obj.transform.Rotate(new Vector3(0,0,180));

                            if (obj.transform.position.x > pos1.x && obj.transform.position.y < pos2.y || obj.transform.position.x > pos2.x && obj.transform.position.y < pos1.y)
                                obj.transform.Rotate(new Vector3(0, 0, 270));

                            if (obj.transform.position.x < pos1.x && obj.transform.position.y > pos2.y || obj.transform.position.x < pos2.x && obj.transform.position.y > pos1.y)
                                obj.transform.Rotate(new Vector3(0, 0, 90));
                        }

                        cornerObjects.Add(obj);
                    }
                }
            }

            //Repeatableobstuffies
            UpdateRepeatableObjects(positions);

            // Refills pointData from the points, so saved data follows the current layout.
            if (updatePointsInStorableData)
            {
                pointData.Clear();
                foreach (Point point in Points)
                {
                    pointData.Add(point.storableData);
                }
            }

            ShapeUpdatedAction?.Invoke();
            ItemManager.UpdateSelectedItemsMesh();
        }

        /// <summary>
        /// Removes all repeated objects, then places new ones along the outline at least
        /// repeatDistance apart. The distance is measured from the last accepted sample and carries
        /// across segments.
        /// </summary>
        private void UpdateRepeatableObjects(List<Vector2> positions)
        {
            RepeatingObjects.ForEach(x => Destroy(x));
            RepeatingObjects.Clear();

            if (!repeatObject) return;
            // Unless repeatRegardlessOfEditState is set, nothing spawns while the first point is
            // active, that is, while the points are shown for editing.
            if (!repeatRegardlessOfEditState && Points.Count > 0 && Points[0].gameObject.activeSelf) return;

            Vector3 previousPos = positions[0];
            foreach (var firstPos in positions)
            {
                Vector2 nextPos = positions[0];

                // IndexOf returns the first equal entry, so a repeated position takes the
                // successor of its first occurrence. The closing segment back to positions[0] is
                // skipped in line mode or when there are only two positions.
                if (positions.IndexOf(firstPos) != positions.Count - 1) nextPos = positions[positions.IndexOf(firstPos) + 1];
                else
                {
                    if (positions.Count == 2 || lineMode) continue;
                    nextPos = positions[0];
                }

                // The step is converted from world distance to lerp fraction. Example: a 5-unit
                // segment with accuracy 0.1 steps by 0.02, about 51 samples.
                for (float i = 0; i <= 1; i += repeatLineLerpAccuracy / Vector2.Distance(firstPos, nextPos))
                {
                    Vector3 lerpPos = Vector3.Lerp(firstPos, nextPos, i);

                    if (Vector3.Distance(previousPos, lerpPos) >= repeatDistance)
                    {
                        var state = UnityEngine.Random.state;
                        // Seeding from the rounded sum of the coordinates gives the same spawn
                        // decision at the same spot on every rebuild. The saved global Random
                        // state is restored afterwards so other users are not affected.
                        UnityEngine.Random.InitState(Mathf.RoundToInt(lerpPos.x + lerpPos.y + lerpPos.z));
                        // Spawns when the random value is at most the chance, so a chance of 1
                        // always spawns and 0 almost never does.
                        if (!(UnityEngine.Random.value > repeatObjectSpawnChance))
                        {
                            GameObject obj = Instantiate(repeatObject, lerpPos, Quaternion.identity, transform);
                            // lerpPos is in local coordinates, while Instantiate placed the object
                            // in world space, so the local position is set again.
                            obj.transform.localPosition = lerpPos;

                            if (rotateRepeatObjectAccordingToAngle)
                            {
                                // The angle points from next back to first. Example: a segment
                                // from (0,0) to (1,0) gives atan2(0,-1) = π, which is 180°.
                                float rad = Mathf.Atan2(firstPos.y - nextPos.y, firstPos.x - nextPos.x);
                                float deg = rad * 180 / Mathf.PI;
                                obj.transform.Rotate(0, 0, deg);
                            }
                            RepeatingObjects.Add(obj);
                        }

                        // previousPos advances even when the roll fails, so spacing stays even
                        // whether or not an object spawns.
                        previousPos = lerpPos;
                        UnityEngine.Random.state = state;
                    }
                }
            }
        }

        /// <summary>
        /// Only in the editor state. Moves the transform offset into every point and zeroes the
        /// transform, so points keep their place relative to the parent. Example: a transform at
        /// (2,1) and a point at local (3,0) become a transform at 0 and a point at local (5,1).
        /// </summary>
        private void MoveShapeToOrigin()
        {
            if (ItemManager.cachedState == State.Editor && keepAtOrigin && transform.localPosition != Vector3.zero)
            {
                Points.ForEach(point => point.transform.localPosition += transform.localPosition);
                Points.ForEach(point => point.storableData.position = point.transform.localPosition);
                transform.localPosition = Vector3.zero;
            }
        }

        /// <summary>
        /// Acts only with exactly two points when one is moving and the other is not. The still
        /// point is reflected through the shape's pivot; for example, a pivot (0,0) and a moving
        /// point at (2,1) put the other point at (-2,-1).
        /// </summary>
        private void CreateTwoPointLineMirror()
        {
            if (Points.Count != 2) return;

            Point movingPoint = null;
            Point notMovingPoint = null;

            foreach (Point point in Points)
            {
                if (point.Moving) movingPoint = point;
                else notMovingPoint = point;
            }

            if (movingPoint && notMovingPoint)
            {
                notMovingPoint.transform.position = -(movingPoint.transform.position - transform.position) + transform.position;
                transform.position = (movingPoint.transform.position + notMovingPoint.transform.position) / 2;
            }
        }

        /// <summary>
        /// Walks the points in order and snaps each one to its already-snapped predecessor, so
        /// every consecutive pair ends up horizontal or vertical. The smaller offset is removed,
        /// and ties remove x. Example: previous (0,0) and current (3,1) give (3,0). The
        /// last-to-first segment is not adjusted.
        /// </summary>
        private void MakeAnglesStraight()
        {
            for (int i = 1; i < Points.Count; i++)
            {
                Point current = Points[i];
                Point previous = Points[i - 1];

                float distanceX = Mathf.Abs(current.transform.position.x - previous.transform.position.x);
                float distanceY = Mathf.Abs(current.transform.position.y - previous.transform.position.y);

                if (distanceX != 0 && distanceY != 0)
                {
                    Vector2 pos = current.transform.position;
                    if (distanceX <= distanceY) pos.x = previous.transform.position.x;
                    else if (distanceX > distanceY) pos.y = previous.transform.position.y;
                
                    current.transform.position = pos;
                    current.storableData.position = pos;
                }
            }
        }

        /// <summary>
        /// Evaluates a quadratic Bézier by nested lerps; the curve bends toward the middle point
        /// without passing through it. Example: with (0,0), (2,2), (4,0) at t = 0.5, the inner
        /// lerps give (1,1) and (3,1), and the result is (2,1).
        /// </summary>
        private Vector3 GetCurvePoint(float curveIndex, Vector3 previousPointPosition, Vector3 currentPointPosition, Vector3 nextPointPosition)
        {
            return Vector3.Lerp(Vector3.Lerp(previousPointPosition, currentPointPosition, curveIndex), Vector3.Lerp(currentPointPosition, nextPointPosition, curveIndex), curveIndex);
        }
    }
}
