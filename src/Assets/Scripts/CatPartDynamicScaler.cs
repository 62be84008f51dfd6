/*
 * Every frame, multiplies the sprite's starting local scale by CatPartManager's
 * PartSpriteTargetScale, axis by axis, so a target of (1,1,1) keeps the original size.
 */
using UnityEngine;

namespace Cat
{
  public class CatPartDynamicScaler : MonoBehaviour
  {
    private CatPartManager catPartManager;
    private Vector3 startScale;

    private void Start()
    {
      // The search starts from the parent, so the manager is looked up on ancestors only, never on
      // this object.
      catPartManager = transform.parent.GetComponentInParent<CatPartManager>();
      startScale = transform.localScale;
    }

    private void Update()
    {
      transform.localScale = new Vector3(catPartManager.PartSpriteTargetScale.x * startScale.x,
        catPartManager.PartSpriteTargetScale.y * startScale.y,
        catPartManager.PartSpriteTargetScale.z * startScale.z);
    }
  }
}
