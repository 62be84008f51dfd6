/*
 * Serializable holder for a performer's sprites; the array starts with one empty slot.
 */
using UnityEngine;

namespace ProphecySystem {
    [System.Serializable]
    public class Performer {
        public Sprite[] sprites = new Sprite[1];
    }
}
