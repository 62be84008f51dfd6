/*
 * A character's color plus three feature prefabs, serializable so Unity can store it.
 */
using UnityEngine;

namespace Cat
{
    [System.Serializable]
    public struct CharacterConfiguration
    {
        public Color color;
        public GameObject featuresPrefab;
        public GameObject liquidFeaturesPrefab;
        public GameObject secondaryFeaturesPrefab;
    }
}
