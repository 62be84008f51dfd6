/*
 * A companion whose health drains each frame and which is deactivated through the parent
 * CatControls when its health reaches zero. Health is clamped to 0..1, and every set reports the
 * new value through HealthUpdatedAction. FixedUpdate sets the horizontal velocity to
 * movementDirection times movementSpeed and keeps the vertical velocity.
 */
using System;
using Cinemachine;
using UnityEngine;

namespace Cat
{
    public class Companion : MonoBehaviour
    {
        public static Action<float> HealthUpdatedAction;

        public CinemachineVirtualCamera virtualCamera;
        public float movementDirection;

        [SerializeField] private float movementSpeed = 9.5f;
        [SerializeField] private float healthDegradationRate = 0.01f;

        private Rigidbody2D rb;
        private float health = 1f;

        public float Health
        {
            get => health;
            set
            {
                health = Mathf.Clamp01(value);
                HealthUpdatedAction?.Invoke(health);
            }
        }

        private void Awake()
        {
            rb = GetComponent<Rigidbody2D>();
        }

        private void Update()
        {
            // Example: a rate of 0.01 and a room multiplier of 1 drain 0.01 per second, so full
            // health lasts 100 seconds.
            Health -= RSSystem.RoomSettings.CurrentRoomSettings.companionHealthDegradationMultiplier * healthDegradationRate * Time.deltaTime;

            // Clamping stops health at exactly 0, so this test catches it.
            if (health <= 0f)
            {
                Debug.Log("[Companion] Companion ran out of health");
                GetComponentInParent<CatControls>().DeactivateCompanion(true);
            }
        }

        private void FixedUpdate()
        {
            if (rb)
            {
                rb.velocity = new Vector2(movementDirection * movementSpeed, rb.velocity.y);
            }
        }
    }
}
