using System;
using UnityEngine;
using static UnityEngine.Mathf;

namespace Cat
{
    public class CatCollision : MonoBehaviour
    {

        // This component will allow the script to tell if the cat is grounded or
        // stuck to the roof. Otherwise cat parts will always be rotating towards
        // the target direction.
        private CatPartManager catPartManager;
        private CatHealth catHealth;
        private CatControls catControls;
        
        internal bool CollidingBottom { get; private set; }
        internal bool CollidingBottomStatic { get; private set; }
        internal Vector2 CollidingBottomPoint { get; private set; }
        internal Transform CollidingBottomTransform { get; private set; }
        internal bool CollidingBottomHasRigidbody { get; private set; }
        
        // Keep track of the positional difference of the Transform that the cat is
        // colliding with. If the transform didn't change between this frame and last,
        // it could still be moving.
        internal bool CollidingBottomTransformSameAsLastFrame { get; private set; }
        internal Vector3 CollidingBottomTransformPositionLastFrame { get; private set; }
        internal Vector3 CollidingBottomTransformPositionDelta { get; private set; }

        internal bool CollidingSide { get; private set; }
        internal bool CollidingSideStatic { get; private set; }
        internal Vector2 CollidingSidePoint { get; private set; }
        internal Vector2 CollidingSideNormal { get; private set; }
        
        internal bool InFloatRefuel { get; private set; }

        [SerializeField] private AudioSource catGroundHitAudioSource;

        [SerializeField] private LayerMask staticEnvironmentLayer;
        [SerializeField] private LayerMask bottomRaycastLayerMask;
        [SerializeField] private LayerMask sideRaycastLayerMask;

        // Sets to true when the cat has been grounded. Set to false when the cat
        // leaves the ground.
        private bool groundHit = false;

        // Keeps track of how long the cat has been off the ground. If the cat hits the
        // ground, squash it; the longer it has been since we last were on the ground,
        // the stronger the squash and the louder the landing sound.
        private float timeSinceLastOnGround = 0f;
    
        // NPC cats don't need their collision with the environment checked every frame.
        // Instead, their collision status is refreshed at a fixed interval.
        private float timeSinceLastCollisionStatusUpdateForNPC = 0f;

        private void Awake()
        {
            catPartManager = GetComponent<CatPartManager>();
            catHealth = GetComponent<CatHealth>();
            catControls = GetComponent<CatControls>();

            isNPC = GetComponent<NPCPathfinder>() != null;
        }

        private void OnEnable()
        {
            timeSinceLastOnGround = 0f;
            catHealth.DeathAction += Death;
        }

        private void OnDisable()
        {
            catHealth.DeathAction -= Death;
        }

        private bool isNPC;

        private void Update()
        {
            // NPC cats update their collision status every 0.05 seconds, while the
            // player-controlled cat updates its collision status every frame.
            if( isNPC )
            {
                timeSinceLastCollisionStatusUpdateForNPC += Time.deltaTime;

                if( timeSinceLastCollisionStatusUpdateForNPC > 0.05f )
                {
                    UpdateCollidingStatus();
                    timeSinceLastCollisionStatusUpdateForNPC = 0f;
                }
            }

            else
                UpdateCollidingStatus();

            // Cat Ice mutes the default ground hit sounds, so there is no need for
            // additional code to check for that.
            catGroundHitAudioSource.mute = catControls.IsCatIceActive();

            // Update the positional difference of the Transform that the cat is 
            // colliding-with, in case it is moving (which that transform might be.)
            CollidingBottomTransformSameAsLastFrame = false;
            if( CollidingBottom )
            {
                RaycastHit2D bottomCollisionRaycast = Physics2D.Raycast( catPartManager.GetCatCenter(), Vector2.down, 10f, bottomRaycastLayerMask );

                // Something went wrong, cat is colliding-bottom with something, but no records of such transform.
                if( bottomCollisionRaycast )
                {
                    // The CollidingBottomTransform is the same this frame as it was in last frame.
                    if( CollidingBottomTransform == bottomCollisionRaycast.transform )
                        CollidingBottomTransformSameAsLastFrame = true;

                    CollidingBottomTransform = bottomCollisionRaycast.transform;

                    CollidingBottomTransformPositionDelta = CollidingBottomTransform.position - CollidingBottomTransformPositionLastFrame;
                    CollidingBottomTransformPositionLastFrame = CollidingBottomTransform.position;
                }

                else
                {
                    CollidingBottomTransform = null;
                }
            }

            else
            {
                CollidingBottomTransform = null;
            }


            if( CollidingBottom && !groundHit )
            {
                if( timeSinceLastOnGround > 2.5f )
                {
                    catPartManager.PartSpriteTargetScale = new Vector3( 1.3f, 0.7f, 1f );

                    if( !catGroundHitAudioSource.isPlaying )
                        catGroundHitAudioSource.volume = 0.6f;
                }

                else if( timeSinceLastOnGround > 1f )
                {
                    catPartManager.PartSpriteTargetScale = new Vector3( 1.2f, 0.8f, 1f );

                    if( !catGroundHitAudioSource.isPlaying )
                        catGroundHitAudioSource.volume = 0.4f;
                }

                else if( timeSinceLastOnGround > 0.5f )
                {
                    catPartManager.PartSpriteTargetScale = new Vector3( 1.1f, 0.9f, 1f );

                    if( !catGroundHitAudioSource.isPlaying )
                        catGroundHitAudioSource.volume = 0.2f;
                }

                if( !catGroundHitAudioSource.isPlaying )
                    catGroundHitAudioSource.Play();

                groundHit = true;
                timeSinceLastOnGround = 0f;
            }

            else if( !CollidingBottom && groundHit )
            {
                groundHit = false;
            }

            if( !groundHit )
            {
                timeSinceLastOnGround += Time.deltaTime;
            }
            
        }

        private void UpdateCollidingStatus()
        {
            CollidingBottom = false;
            CollidingBottomStatic = false;
            CollidingSide = false;
            CollidingSideStatic = false;
            CollidingBottomPoint = new Vector2();
            CollidingSidePoint = new Vector2();

            if( catPartManager.Parts.Count == 0 )
                return;

            Vector2 pos = catPartManager.GetCatCenter();

            RaycastHit2D[] bottomCollisionRaycasts = new RaycastHit2D[3];
            float maxBottomRaysLen = 0.6f;
            float lateralOffsetMultiplier = 0.2f;

            // Check for collision on the bottom of the cat.
            bottomCollisionRaycasts[0] = Physics2D.Raycast(
                pos,
                new Vector2( 0f, -1f ),
                maxBottomRaysLen,
                bottomRaycastLayerMask );
            
            bottomCollisionRaycasts[1] = Physics2D.Raycast(
                pos,
                new Vector2( -lateralOffsetMultiplier, -1f ),
                maxBottomRaysLen,
                bottomRaycastLayerMask );

            bottomCollisionRaycasts[2] = Physics2D.Raycast(
                pos,
                new Vector2( lateralOffsetMultiplier, -1f ),
                maxBottomRaysLen,
                bottomRaycastLayerMask );
            
            foreach( RaycastHit2D rh in bottomCollisionRaycasts )
            {
                // Something was hit, and the collider is a physical one.
                if( rh.collider != null && !rh.collider.isTrigger )
                {
                    CollidingBottom = true;
                    CollidingBottomPoint = rh.point;

                    // Bottom collision belongs to a static maze element. 
                    if( staticEnvironmentLayer == ( staticEnvironmentLayer | ( 1 << rh.collider.gameObject.layer ) ) )
                        CollidingBottomStatic = true;

                    if( rh.rigidbody )
                        CollidingBottomHasRigidbody = true;
                    else
                        CollidingBottomHasRigidbody = false;
                }
            }

            // Check for collision on the side of the cat.

            float maxSideRaysLength = 0.6f;
            lateralOffsetMultiplier = 0.2f;

            Vector2[] sideCollisionDirections = 
            {
                new Vector2( 1f, 0f ),
                new Vector2( 1f, -lateralOffsetMultiplier ),
                new Vector2( 1f, lateralOffsetMultiplier )
            };
            
            foreach( Vector2 direction in sideCollisionDirections )
            {
                RaycastHit2D rh = Physics2D.Raycast( pos, direction, maxSideRaysLength, sideRaycastLayerMask );

                if( rh.collider != null && !rh.collider.isTrigger && rh.collider.tag != "Damage" )
                {
                    CollidingSide = true;

                    // Side collision belongs to a static maze element.
                    if( staticEnvironmentLayer == ( staticEnvironmentLayer | ( 1 << rh.collider.gameObject.layer ) ) )
                        CollidingSideStatic = true;

                    CollidingSidePoint = rh.point;
                    CollidingSideNormal = rh.normal;
                }

            }
            if( CollidingSide ) return;

            sideCollisionDirections = new Vector2[]
            {
                new Vector2( -1f, 0f ),
                new Vector2( -1f, -lateralOffsetMultiplier ),
                new Vector2( -1f, lateralOffsetMultiplier )
            };
            
            foreach( Vector2 direction in sideCollisionDirections )
            {
                RaycastHit2D rh = Physics2D.Raycast( pos, direction, maxSideRaysLength, sideRaycastLayerMask );

                if( rh.collider != null && !rh.collider.isTrigger && rh.collider.tag != "Damage" )
                {
                    CollidingSide = true;

                    // Side collision belongs to a static maze element.
                    if( staticEnvironmentLayer == ( staticEnvironmentLayer | ( 1 << rh.collider.gameObject.layer ) ) )
                        CollidingSideStatic = true;

                    CollidingSidePoint = rh.point;
                    CollidingSideNormal = rh.normal;
                }

            }
        }

        public bool IsStuck()
        {
            return IsStuck(catPartManager.GetCatCenter());
        }

        private bool IsStuck(Vector2 position)
        {
            return GetStuckCount(position) == 4;
        }

        public int GetStuckCount()
        {
            return GetStuckCount(catPartManager.GetCatCenter());
        }
        
        private int GetStuckCount(Vector2 position)
        {
            if( !catPartManager.Head )
                return 0;
            
            float maxDis = 0.65f;

            Vector2[] dirs = 
            {
                new Vector2(0f, maxDis),
                new Vector2(0f, -maxDis),
                new Vector2(-maxDis, 0f),
                new Vector2(maxDis, 0f)
            };

            LayerMask lm = 1 << LayerMask.NameToLayer("Static Environment");

            int stuckCount = 0;

            foreach( Vector2 dir in dirs )
            {
                RaycastHit2D rh = Physics2D.Raycast(
                    position + dir, dir, 0f, lm);

                if( rh )
                    stuckCount++;
            }

            return stuckCount;
        }

        public void OnCollisionEnter2D( Collision2D c )
        {
            string collisionTag = c.gameObject.tag;

            if( collisionTag == "Damage" )
                catHealth.TakeDamage();
            
            else if( collisionTag == "Instant Death" )
                catHealth.Die();
        }

        public void OnTriggerEnter2D( Collider2D c )
        {
            string colliderTag = c.gameObject.tag;

            switch( colliderTag )
            {
                case "Door":
                    catPartManager.CheckpointPassed = false;

                    if( !catControls.PlayerControlled )
                        catPartManager.DestroyCat( 0.12f );


                    break;
                
                case "Float Refuel":
                    InFloatRefuel = true;

                    if( catControls.CurrentState == State.Float )
                        catControls.FloatForceTargetDirection = c.transform.rotation.eulerAngles.z;
                    else
                        catControls.FloatForceDirection = c.transform.rotation.eulerAngles.z;

                    break;

                case "Damage":
                    catHealth.TakeDamage();

                    break;

                case "Instant Death":
                    catHealth.Die();

                    break;
                
            }
        }

        public void OnTriggerStay2D( Collider2D c )
        {
            if( c.gameObject.CompareTag( "Float Refuel" ) )
            {
                InFloatRefuel = true;

                if( catControls.CurrentState == State.Float )
                    catControls.FloatForceTargetDirection = c.transform.rotation.eulerAngles.z;
            }
        }

        public void OnTriggerExit2D( Collider2D c )
        {
            string colliderTag = c.gameObject.tag;

            switch( colliderTag )
            {
                case "Float Refuel":
                    InFloatRefuel = false;

                    break;
            }
        }

        private void Death()
        {
            InFloatRefuel = false;
        }

    }
}
