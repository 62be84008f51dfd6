/*
 * Shows a timed pop-up when a challenge is completed. Start stores this component as the static
 * instance and subscribes ShowToast to ChallengeManager.challengeCompletedAction. ShowToast opens
 * the panel, plays the sound and sets the shared countdown to its two-second maximum. Update
 * counts the countdown down and closes the panel once when it reaches zero, re-enabling the
 * spinners, while OnEnable closes the panel instantly and clears the countdown.
 */
using UnityEngine;
using UITransitions;

namespace ChallengeSystem
{
    public class ChallengeToast : MonoBehaviour
    {

        [SerializeField] private UIMovement toastMovement = null;
        [SerializeField] private Spinner[] spinners = null;
        [SerializeField] private AudioSource audioSource = null;

        // How long the toast stays open for.
        private static float toastCooldown = 0f;
        private static float toastCooldownMax = 2f;
        private static bool toastClosed = true;

        private static ChallengeToast instance;

        private void Start()
        {
            instance = this;
            ChallengeManager.challengeCompletedAction += ShowToast;
        }

        private void OnEnable()
        {
            toastMovement.Close( isInstant: true, fromParent: false );
            toastCooldown = 0f;
        }

        private void Update()
        {
            if( toastCooldown > 0f )
            {
                toastCooldown -= Time.deltaTime;
                toastClosed = false;
            }

            // Clamping makes an overshoot land exactly on zero so the equality test below fires:
            // 0.01 minus a 0.016 frame gives -0.006, clamped to 0, and the toast closes that same
            // frame.
            toastCooldown = Mathf.Clamp( toastCooldown, 0f, toastCooldownMax );

            if( toastCooldown == 0f && !toastClosed )
            {
                instance.toastMovement.Close( isInstant: false, fromParent: false );
                toastClosed = true;

                foreach( Spinner spinner in spinners )
                    spinner.enabled = true;
            }
        }

        private void ShowToast( int world )
        {
            if( !instance ) return;

            foreach( Spinner spinner in spinners )
            {
                // Sometimes this component is destroyed during application quit, so we should check for it null.
                if( spinner )
                    spinner.enabled = true;
            }

            instance.toastMovement.Open( isInstant: false, fromParent: false );
            instance.audioSource.Play();

            toastCooldown = toastCooldownMax;
        }

    }
}
