/*
 * Rotates this object every frame by per-axis speeds in degrees per second, either through its
 * transform or, when useRigidbody2D is set, through a Rigidbody2D on the z axis only. Turbo
 * replaces the z speed with 600. The rotation taken at each enable is what ResetRotation restores,
 * on disable or on becoming visible when those toggles are set. A Boiler on the same object is
 * asked to update its rotation at start, enable and visibility.
 */
using UnityEngine;

// Just spins a bunch

[DataEditorComponent("EDITOR_DATAEDITOR_SPINNER_TITLE")]
public class Spinner : MonoBehaviour
{
    public float xRotationSpeed;
    public float yRotationSpeed;
    [DataEditorConditional("turbo", false)]
    [DataEditorSlider("GENERIC_UILABEL_SPEED", -80, 80, true, false, true, false)] public float zRotationSpeed;
    private bool usingUI;
    RectTransform rt;
    Rigidbody2D rb;
    [DataEditorToggle("EDITOR_DATAEDITOR_SPINNER_RESETROTATIONONVISIBLE_TOGGLE_LABEL")]
    public bool resetRotationOnVisible;
    [DataEditorToggle("GENERIC_UILABEL_TURBO")]
    public bool turbo;
    [SerializeField] private bool useRigidbody2D;
    [SerializeField] private bool resetRotationOnDisable; // Cringe
    private Quaternion startRotation;

    private void Start()
    {
        if (GetComponent<Transform>())
        {
            usingUI = false;
        }
        else if (GetComponent<RectTransform>())
        {
            usingUI = true;
            rt = GetComponent<RectTransform>();
        }

        if (!usingUI)
        {
            // rb is fetched only here, so the rigidbody branch of Update needs a Rigidbody2D on
            // this object whenever useRigidbody2D is set.
            if (useRigidbody2D)
            {
                rb = GetComponent<Rigidbody2D>();
            }
        }

        if (GetComponent<Boiler>()) // Corrects sawblade when spawned in boilerplate
        {
            GetComponent<Boiler>().UpdateRotation();
        }
    }

    private void OnEnable()
    {
        if (GetComponent<Boiler>())
        {
            GetComponent<Boiler>().UpdateRotation();
        }
        // Taken on every enable, so a reset returns to the rotation from the latest enable, not
        // the first.
        startRotation = transform.rotation;
    }

    private void OnDisable()
    {
        if (resetRotationOnDisable)
        {
            ResetRotation();
        }
    }

    private void OnBecameVisible()
    {
        if (resetRotationOnVisible)
        {
            ResetRotation();
        }
        if (GetComponent<Boiler>()) // Corrects the rotation when reappearing
        {
            GetComponent<Boiler>().UpdateRotation();
        }
    }

    private void Update()
    {
        if (usingUI)
        {
            rt.Rotate(xRotationSpeed * Time.deltaTime, yRotationSpeed * Time.deltaTime, (turbo ? 600 : zRotationSpeed) * Time.deltaTime);
            return;
        }

        if (!useRigidbody2D)
        {
            transform.Rotate(xRotationSpeed * Time.deltaTime, yRotationSpeed * Time.deltaTime, (turbo ? 600 : zRotationSpeed) * Time.deltaTime);
            return;
        }

        // MoveRotation turns the body through physics; a speed of 90 at 0.02 s per frame adds 1.8
        // degrees.
        rb.MoveRotation(rb.rotation + (turbo ? 600 : zRotationSpeed) * Time.deltaTime);
    }

    public void ResetRotation() // Call this to outside scripts
    {
        transform.rotation = startRotation;
    }
}
