/*
 * Switches the platform's Rigidbody2D between heavier drag and gravity while a Player-tagged
 * object touches it, and lighter values otherwise. Contact is tracked by the collision stay and
 * exit callbacks and applied every Update.
 */
using UnityEngine;

public class FloatingPlatform : MonoBehaviour {
	[SerializeField] private Rigidbody2D rb;
	[SerializeField] private bool        playerOnPlatform;

	private float dragWithPlayer       = 8;
	private float dragWithoutPlayer    = 2;
	private float gravityWithPlayer    = 1;
	private float gravityWithoutPlayer = 0.2f;

	void Update() {
		if (playerOnPlatform) {
			rb.drag         = dragWithPlayer;
			rb.gravityScale = gravityWithPlayer;
		}
		else {
			rb.drag         = dragWithoutPlayer;
			rb.gravityScale = gravityWithoutPlayer;
		}
	}

	void OnCollisionStay2D(Collision2D c) {
		if (c.gameObject.tag == "Player") {
			playerOnPlatform = true;
		}
	}

	void OnCollisionExit2D(Collision2D c) {
		if (c.gameObject.tag == "Player") {
			playerOnPlatform = false;
		}
	}
}
