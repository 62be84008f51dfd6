/*
 * Creates a box area around the cat that freezes hazards inside it while the cat stays there.
 * Awake registers the static Instance, freezes every supported item overlapping the box and fires
 * SpawnAction; Start then fades the sprite in from white. Each frame the cat's centre is tested
 * against the collider's bounds. Once the cat leaves, DestroyArea releases the stored items and an
 * expand-and-fade animation destroys the object, whose OnDestroy clears Instance and fires
 * DespawnAction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cat;

public class TurboFreezeArea : MonoBehaviour
{
	public static TurboFreezeArea Instance { get; private set; }
	public static System.Action SpawnAction;
	public static System.Action DespawnAction;

	private float animationSpeed = 9;

	public BoxCollider2D BoxCollider;
	private SpriteRenderer spriteRenderer;

	public CatPartManager catPartManager;

	[SerializeField] private LayerMask layerMask;

	/// <summary>
	/// Holds the exact component frozen for each item, so unfreezing can cast it back by type and
	/// make the matching call.
	/// </summary>
	List<Component> frozenItems = new List<Component>();

	bool beingDestroyed = false;
	
	private void Awake()
    {
		Instance = this;

		BoxCollider = GetComponentInChildren<BoxCollider2D>();
		spriteRenderer = GetComponentInChildren<SpriteRenderer>();

		FreezeAllItemsInRange();

		SpawnAction?.Invoke();
    }

    IEnumerator Start()
    {
		Color endColor = spriteRenderer.color;

		spriteRenderer.color = Color.white;
		
		// At speed 9 and 60 frames per second, i rises by 0.15 per frame, so the fade-in takes
		// about seven frames.
		for (float i = 0; i < 1; i += animationSpeed * Time.deltaTime)
        {
			spriteRenderer.color = Color.Lerp(Color.white, endColor, i);

			yield return new WaitForEndOfFrame();
        }

		spriteRenderer.color = endColor;
	}

	private void OnDestroy()
	{
		Instance = null;
		DespawnAction?.Invoke();
	}

    void Update()
    {
        // Once the destroy animation has begun, the cat's position is no longer checked.
        if (beingDestroyed)
			return;

        if (!BoxCollider.bounds.Contains(catPartManager.GetCatCenter()))
			DestroyArea();
    }

    private void FreezeAllItemsInRange()
    {
		// Freezing runs only once per area; a non-empty list means it already ran.
		if (frozenItems.Count > 0)
			return;

		// The query box is centred on this transform and shrunk by 3 units per axis. A 10 by 10
		// collider size therefore tests a 7 by 7 box, so colliders only in the outer 1.5 units are
		// not caught.
		Collider2D[] colliders = (Physics2D.OverlapBoxAll(transform.position, BoxCollider.size - new Vector2(3, 3), 0f, layerMask));

        foreach (Collider2D collider in colliders)
        {
			ItemOrbit itemOrbit = collider.GetComponent<ItemOrbit>();
            // The Contains checks keep an item with several colliders from being frozen and stored
            // more than once.
            if (itemOrbit && !frozenItems.Contains(itemOrbit))
			{
				itemOrbit.Freeze();
				frozenItems.Add(itemOrbit);
			}

            JumpingSpike jumpingSpike = collider.GetComponentInParent<JumpingSpike>();
			if (jumpingSpike && !frozenItems.Contains(jumpingSpike))
            {
				jumpingSpike.Freeze();
				frozenItems.Add(jumpingSpike);
			}

			FallingBlock fallingBlock = collider.GetComponentInParent<FallingBlock>();
			if (fallingBlock && !frozenItems.Contains(fallingBlock))
            {
				fallingBlock.Freeze();
				frozenItems.Add(fallingBlock);
            }

			Spinner spinner = collider.GetComponent<Spinner>();
			if (spinner && !frozenItems.Contains(spinner))
            {
				spinner.enabled = false;
				frozenItems.Add(spinner);
			}

			MovingItemLine movingItemLine = collider.GetComponentInParent<MovingItemLine>();
			if (movingItemLine && !frozenItems.Contains(movingItemLine))
            {
				movingItemLine.freezeItem = true;
				frozenItems.Add(movingItemLine);
			}

			ZBlock zBlock = collider.GetComponentInParent<ZBlock>();
			if (zBlock && !frozenItems.Contains(zBlock))
            {
				zBlock.freeze = true;
				frozenItems.Add(zBlock);
			}

            TogglePlatform togglePlatform = collider.GetComponent<TogglePlatform>();
            // TogglePlatform is searched on the collider, then up its parents, then starting from
            // its parent.
            if (!togglePlatform && collider.transform.parent)
            {
				togglePlatform = collider.GetComponentInParent<TogglePlatform>();
            }
			if (!togglePlatform && collider.transform.parent)
			{
				togglePlatform = collider.transform.parent.GetComponentInParent<TogglePlatform>();
			}
			if (togglePlatform && !frozenItems.Contains(togglePlatform))
			{
				togglePlatform.Freeze = true;
				frozenItems.Add(togglePlatform);
			}
		}
    }

	private void UnfreezeAllSavedItems()
    {
        foreach (Component component in frozenItems)
        {
			// Items destroyed while frozen fail this Unity null check and are skipped.
			if (component)
            {
                // Matches on the type name returned by GetType().ToString(), so each case string
                // must equal that name exactly; components of any other type are left unchanged.
                switch (component.GetType().ToString())
                {
					case "ItemOrbit":
						(component as ItemOrbit).Unfreeze();
						break;
					case "JumpingSpike":
						(component as JumpingSpike).Unfreeze();
						break;

					case "FallingBlock":
						(component as FallingBlock).Unfreeze();
						break;

					case "Spinner":
						(component as Spinner).enabled = true;
						break;

					case "MovingItemLine":
						(component as MovingItemLine).freezeItem = false;
						break;

					case "ZBlock":
						(component as ZBlock).freeze = false;
						break;

					case "TogglePlatform":
						(component as TogglePlatform).Freeze = false;
						break;
                }
            }
        }

		// Clearing the list means a second DestroyArea call releases nothing.
		frozenItems.Clear();
    }

	public void DestroyArea()
    {
        UnfreezeAllSavedItems();
        StartCoroutine(DestroyAnimation());
    }

	private IEnumerator DestroyAnimation()
    {
        // Repeat calls exit here, so only the first call animates and destroys the area.
        if (beingDestroyed)
        {
			yield break;
        }

		beingDestroyed = true;

		Color startingColor = spriteRenderer.color;

		for (float i = 0; i < 1; i += animationSpeed * Time.deltaTime)
		{
			// Grows to 25 times its size while fading to transparent white, at the same speed as
			// the fade-in.
			transform.localScale = Vector3.Lerp(Vector3.one, new Vector3(25, 25, 1), i);

			spriteRenderer.color = Color.Lerp(startingColor, new Color(1, 1, 1, 0), i);

			yield return new WaitForEndOfFrame();
		}

		Destroy(gameObject);
	}
}
