/*
 * Groups the physics and appearance settings for one cat state: speed, gravity, mass, color,
 * collider radius, rigidbody modes and distance-joint options. It is Serializable so Unity can
 * store it in inspector fields.
 */
using UnityEngine;

namespace Cat
{
    [System.Serializable]
    public struct StateConfiguration
    {
        public float speed;
        public float gravity;
        public float mass;
        public Color color;
        public float colliderRadius;
        public CollisionDetectionMode2D collisionDetectionMode;
        public RigidbodyInterpolation2D rigidbodyInterpolation;
        public float distance;
        public bool useDistanceJoint;
        public bool disableFirstDistanceJoint;
        public bool maxDistanceOnly;
        public bool resetVelocity;
    }
}
