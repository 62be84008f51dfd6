/*
 * Reports whether the item's collider overlaps anything on the clip layers. During a shared
 * playtest, Check briefly enables the collider, casts it with zero displacement to list its
 * current overlaps, then disables it again. Outside a playtest it uses IsTouchingLayers instead,
 * which reads contacts from the last physics step. That path needs the collider enabled, which
 * only happens in editor state, and Awake sets that starting state.
 */
using UnityEngine;

public class ItemClipCheck : MonoBehaviour
{
    [SerializeField]
    private LayerMask clipLayerMask;

    [SerializeField]
    private Collider2D colliderToCheck;

    public Collider2D GetCollider()
    {
        return colliderToCheck;
    }

    void Awake()
    {
        colliderToCheck.enabled = PolyMap.ItemManager.cachedState == PolyMap.State.Editor;
    }

    public bool Check()
    {
        bool clip = false;

        if (RoomEditorSharePlaytest.PlaytestActive)
        {
            // If the item is not part of a block, then allow it to check for clips with itself.
            bool isPartOfBlock = false;
            foreach (string name in new string[] { "Jumping Spike", "Falling Block" })
            {
                if (gameObject.name == name + " Parent(Clone)")
                {
                    isPartOfBlock = true;
                    // To accommodate for blocks, where the clip check was erroringly interacting with the other parts of the block.
                    RaycastHit2D[] hits = new RaycastHit2D[2];
                    colliderToCheck.enabled = true;
                    colliderToCheck.Cast(Vector2.zero, new ContactFilter2D { layerMask = clipLayerMask, useLayerMask = true }, hits);
                    for (int i = 0; i < hits.Length; i++)
                    {
                        if (hits[i])
                        {
                            if (hits[i].transform.name != name)
                            {
                                clip = true;
                                break;
                            }
                        }
                    }
                    colliderToCheck.enabled = false;
                }
            }

            if (!isPartOfBlock)
            {
                colliderToCheck.enabled = true;
                // Cast returns the number of hits, so a one-slot buffer is enough to tell whether
                // any overlap exists.
                clip = colliderToCheck.Cast(Vector2.zero, new ContactFilter2D { layerMask = clipLayerMask, useLayerMask = true }, new RaycastHit2D[1]) > 0;
                colliderToCheck.enabled = false;
            }
        }
        else
        {
            colliderToCheck.enabled = PolyMap.ItemManager.cachedState == PolyMap.State.Editor;
            clip = colliderToCheck.IsTouchingLayers(clipLayerMask);
        }

        return clip;
    }
}
