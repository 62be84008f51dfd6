using System.Collections;
using UnityEngine;
// Changes the texture's XY offsets every frame to make it scroll, Used in wall objects.

public class ScrollTexture : MonoBehaviour
{
    private Renderer scrollableRenderer; // Renderer to scroll texture of
    private bool active; // Is it able to scroll the texture?
    [SerializeField] private bool overrideAndroid = false; // Let it move even if on mobile?
    public float xSpeed = 1f; // Speed on the X axis
    public float ySpeed = 1f; // Speed on the Y axis
    public string propertyName = "_MainTex"; // Texture propertyName to scroll
    public float randomizedStartingXSpeedMax = 0f; // Random X speed on start upwards (to not make the textures symmetrical)
    public float randomizedStartingXSpeedMin = 0f; // Random X speed on start downwards
    public float randomizedStartingYSpeedMax = 0f; // Same as X Max max but Y
    public float randomizedStartingYSpeedMin = 0f; // Same as X Max min but Y
    private Vector2 cachedOffset;

    void Awake()
    {
        ThemeSystem.themeAppliedAction += ThemeUpdated; // Update theme
    }

    IEnumerator Start()
    {
        yield return new WaitForEndOfFrame(); // wait for things to reparent themselves
        scrollableRenderer = GetComponent<Renderer>();
        cachedOffset = scrollableRenderer.material.GetTextureOffset(propertyName);

        if (randomizedStartingXSpeedMax != 0 && randomizedStartingXSpeedMin != 0)
        {
            xSpeed = Random.Range(randomizedStartingXSpeedMin, randomizedStartingXSpeedMax);
        }
        if (randomizedStartingYSpeedMax != 0 && randomizedStartingYSpeedMin != 0)
        {
            ySpeed = Random.Range(randomizedStartingYSpeedMin, randomizedStartingYSpeedMax);
        }

        active = true;
    }
    void Update()
    {
        if (!active) return;

        Vector2 currentScroll = new Vector2(cachedOffset.x + (xSpeed * Time.deltaTime), cachedOffset.y + (ySpeed * Time.deltaTime)); // Offset by speed every frame
        currentScroll.x %= 1;
        currentScroll.y %= 1;

        scrollableRenderer.material.SetTextureOffset(propertyName, currentScroll);
        cachedOffset = currentScroll;
    }

    private void ThemeUpdated() // Restarts scroll because for some reason it'd be fucked up after a theme update
    {
        active = false;

        if (this && this.gameObject && this.gameObject.activeSelf && this.gameObject.activeInHierarchy)
        {
            StartCoroutine(Start());
        }
    }
}
