/*
 * Lets the cat carry one pickup item above its body. PickupItem grabs the nearest tagged item
 * around the head, freezes its physics and sets its owner. ThrowItem or SeparateItem hand it back
 * to dynamic physics. While an item is held, UpdateCarryItemOffset runs from Update, LateUpdate
 * and OnJumpPad and eases the item toward a point above the cat center, shifted by the body's
 * velocity. While nothing is held, LateUpdate asks the nearest item to glow, unless the short
 * cooldown after a throw is still running. The held item is dropped when the cat's state leaves
 * Normal or just before death, through the events subscribed in OnEnable.
 */
using UnityEngine;

namespace Cat
{
    public class PickupItemCarry : MonoBehaviour
    {
        public bool AllowPickup { get; set; } = true;

        /// <summary>
        /// First entry of CatPartManager.PartRigidbodies, whose velocity shapes the carry offset;
        /// it is fetched again on each state switch, and lazily when missing.
        /// </summary>
        private Rigidbody2D velocityCheckRigidbody;
        internal GameObject CarryingItem { get; private set; }

        private float itemSearchRadius = 2;
        /// <summary>
        /// Base lift above GetCatCenter for the held item, before the velocity offset is added.
        /// </summary>
        private Vector3 carryingPositionOffset = new Vector3(0, 2.2f, 0);
        /// <summary>
        /// Buffer for GetClosestItem's overlap query; colliders beyond these 32 slots in one query
        /// are never considered.
        /// </summary>
        private Collider2D[] nearbyColliders = new Collider2D[32];


        private CatPartManager catPartManager;
        private CatControls catControls;
        private CatHealth catHealth;

        /// <summary>
        /// Static, so it fires when any instance of this component picks something up.
        /// </summary>
        public static System.Action ItemPickedUpAction;

        /// <summary>
        /// Seconds left before the closest item may be made to glow again; ThrowItem sets it to
        /// 0.5.
        /// </summary>
        private float glowCooldown;
        /// <summary>
        /// OnJumpPad sets this to 1 and Update counts it down to 0; while it lasts, its value is
        /// added directly as extra lift on the held item.
        /// </summary>
        private float jumppadCooldown;



        private void Awake()
        {
            catPartManager = GetComponent<CatPartManager>();
            catControls = GetComponent<CatControls>();
            catHealth = GetComponent<CatHealth>();
        }

        private void OnEnable()
        {
            // Both handlers, and the death handler, are removed in OnDisable; the pairs must match
            // or the events keep calling a disabled component.
            catControls.StateSwitchAction += CheckIfCatStateChangedFromNormal;
            catControls.StateSwitchAction += OnStateSwitched;
            catHealth.PreDeathAction += SeparateItem;
        }

        private void OnDisable()
        {
            catControls.StateSwitchAction -= CheckIfCatStateChangedFromNormal;
            catControls.StateSwitchAction -= OnStateSwitched;
            catHealth.PreDeathAction -= SeparateItem;
        }

        private void OnStateSwitched(int state)
        {
            UpdateVelocityCheckRigidbody();
        }

        private void Update()
        {
            // Both cooldowns are clamped to exactly 0 because LateUpdate tests glowCooldown == 0
            // and the jump pad value is added straight into the lift.
            if (glowCooldown > 0)
            {
                glowCooldown -= Time.deltaTime;
                if (glowCooldown < 0)
                    glowCooldown = 0;
            }
            if (jumppadCooldown > 0)
            {
                jumppadCooldown -= Time.deltaTime;
                if (jumppadCooldown < 0)
                    jumppadCooldown = 0;
            }

            UpdateCarryItemOffset();
        }

        private void LateUpdate()
        {
            // Glow is requested every frame while empty-handed; GetClosestItem returns null when
            // nothing is in range or there is no head, so the glow call then does nothing.
            if (!CarryingItem && glowCooldown == 0)
            {
                SetVisibleGlowOnItem(GetClosestItem()?.GetComponent<ThrowableItem>());
            }
            UpdateCarryItemOffset();
        }

        public void OnJumpPad()
        {
            jumppadCooldown = 1;
            UpdateCarryItemOffset();
        }

        private void UpdateCarryItemOffset()
        {
            if (CarryingItem && catPartManager.Head)
            {
                if (!velocityCheckRigidbody)
                {
                    UpdateVelocityCheckRigidbody();
                }

                // Example: velocity (10, 24) gives x 0.5 and y 2. A jump pad value of 0.5 raises y
                // to 2.5, which clamps to 2, and jumping then adds 0.75 for 2.75. A falling
                // velocity such as y -8 is not divided and clamps to 0, so the item never sinks
                // below the base offset.
                Vector3 velocityOffset = (Vector3)velocityCheckRigidbody.velocity;
                // Adjust for smaller face
                velocityOffset.x /= 20f;
                if (velocityOffset.y > 0)
                {
                    velocityOffset.y /= 12f;
                }


                velocityOffset.y += jumppadCooldown;
                velocityOffset.y = Mathf.Clamp(velocityOffset.y, 0, 2.0f);
                if (catControls.Jumping)
                {
                    velocityOffset.y += 0.75f;
                }

                // Each call closes a fraction 20 * deltaTime of the remaining gap, about a third
                // at 60 frames per second, and this runs twice per frame from Update and
                // LateUpdate.
                CarryingItem.transform.position = Vector3.Lerp(CarryingItem.transform.position, catPartManager.GetCatCenter() + carryingPositionOffset + velocityOffset
                    , 20 * Time.deltaTime);
            }
        }


        internal void PickupItem()
        {
            // Only an empty-handed cat in the Normal state can pick up, matching
            // CheckIfCatStateChangedFromNormal, which drops the item in any other state.
            if (CarryingItem || GetComponent<CatControls>().CurrentState != State.Normal)
                return;

            if (!GetClosestItem())
                return;

            CarryingItem = GetClosestItem();
            // The item is made kinematic, with all constraints frozen and zero velocity, so it
            // moves only through the transform lerp in UpdateCarryItemOffset.
            CarryingItem.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            CarryingItem.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeAll;
            CarryingItem.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            CarryingItem.GetComponent<ThrowableItem>().owner = gameObject;
            CarryingItem.GetComponent<ThrowableItem>().PickedUp();

            ItemPickedUpAction?.Invoke();
        }

        internal void ThrowItem()
        {
            if (!CarryingItem)
            {
                return;
            }

            // Throw Direction
            Vector2 ThrowDirection = new Vector2();

            // Only the sign of the movement direction matters: left throws at (-25, 15), right at
            // (25, 15), and standing still releases with zero velocity, which is a plain drop.
            if (catControls.targetMovementDirection < 0)
            {
                ThrowDirection = new Vector2(-25, 15);
            }
            else if (catControls.targetMovementDirection > 0)
            {
                ThrowDirection = new Vector2(25, 15);
            }
            else
            {
                ThrowDirection = new Vector2(0, 0);
            }

            CarryingItem.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Dynamic;
            CarryingItem.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.None;
            // Velocity is set before SeparateItem, which restores dynamic physics and clears the
            // owner but leaves this velocity untouched.
            CarryingItem.GetComponent<Rigidbody2D>().velocity = ThrowDirection;

            // Keeps the just-thrown item, or any other, from being made to glow for half a second.
            glowCooldown = .5f;
            SeparateItem();
        }

        /// <summary>
        /// Separates the cat from the item, without applying velocities.
        /// </summary>
        public void SeparateItem()
        {
            // Also runs from the pre-death event and from state switches, so it accepts being
            // called with nothing held; CarryingItem is cleared either way.
            if (CarryingItem)
            {
                CarryingItem.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Dynamic;
                CarryingItem.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.None;
                CarryingItem.GetComponent<ThrowableItem>().owner = null;
                CarryingItem.GetComponent<ThrowableItem>().WallCheck();
            }
            CarryingItem = null;
        }


        private void CheckIfCatStateChangedFromNormal(int state)
        {
            if (state != (int)State.Normal)
                SeparateItem();
        }

        private void UpdateVelocityCheckRigidbody()
        {
            velocityCheckRigidbody = catPartManager.PartRigidbodies[0];
        }


        private GameObject GetClosestItem()
        {
            if (!catPartManager.Head)
            {
                return null;
            }
            GameObject closestItem = null;
            // The query is centered on the head with radius itemSearchRadius, and its result count
            // is capped by the buffer size.
            int colliderCount = Physics2D.OverlapCircleNonAlloc(catPartManager.Head.transform.position, itemSearchRadius, nearbyColliders);
            for (int i = 0; i < colliderCount; i++)
            {
                Collider2D collider = nearbyColliders[i];
                // Keeps the tagged collider nearest the head; on equal distance, the one found
                // first stays.
                if (collider && collider.gameObject.tag == "Pickup Item")
                {
                    if (closestItem != null)
                    {
                        if (Vector3.Distance(catPartManager.Head.transform.position, collider.gameObject.transform.position) < Vector3.Distance(catPartManager.Head.transform.position, closestItem.transform.position))
                        {
                            closestItem = collider.gameObject;
                            continue;
                        }
                    }
                    else
                    {
                        closestItem = collider.gameObject;
                    }
                }

            }

            return closestItem;
        }

        private void SetVisibleGlowOnItem(ThrowableItem throwableItem)
        {
            throwableItem?.Glow();
        }
    }
}
