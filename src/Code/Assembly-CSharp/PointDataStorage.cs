/*
 * Serializable wrapper that holds a list of Point.StorableData as a single object.
 */
using System.Collections.Generic;
using PolyMap;

namespace PuzzleGame
{
    [System.Serializable]
    public class PointDataStorage
    {
        public List<Point.StorableData> pointData;
    }
}
