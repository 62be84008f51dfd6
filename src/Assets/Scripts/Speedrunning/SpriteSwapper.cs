/*
 * Cycles an image through its sprite array once per second, starting after a one-second delay and
 * wrapping back to the first sprite after the last.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpriteSwapper : MonoBehaviour {
    [SerializeField] private Image image;
    [SerializeField] private Sprite[] sprites = new Sprite[0];

    private int current {get; set;} = 0;

    private void Start() {
        InvokeRepeating(nameof(SwapSprite), 1f, 1f);
    }

    private void SwapSprite() {
        current++;

        if (current >= sprites.Length)
            current = 0;

        image.sprite = sprites[current];
    }
}
