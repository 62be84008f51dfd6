/*
 * Configures the NPC's child camera and mesh once at start for its colour. The NPCPathfinder on
 * the same GameObject supplies npcColor, and the matching serialized layer mask, render texture
 * and material are applied. The camera then renders only that colour's layers into that colour's
 * texture, and the child MeshRenderer receives that colour's material. Nothing changes if there is
 * no child camera or the colour has no case.
 */
using UnityEngine;

namespace Cat
{
    public class NPCMetaballCamera : MonoBehaviour
    {
        /// <summary>
        /// Each colour has a mask, a target texture and a material set in the Inspector, and the
        /// matching case in Start uses all three together.
        /// </summary>
        [SerializeField]
        private LayerMask redLayerMask;
        [SerializeField]
        private RenderTexture redTargetTexture;
        [SerializeField]
        private Material redMaterial;

        [SerializeField]
        private LayerMask greenLayerMask;
        [SerializeField]
        private RenderTexture greenTargetTexture;
        [SerializeField]
        private Material greenMaterial;

        [SerializeField]
        private LayerMask blueLayerMask;
        [SerializeField]
        private RenderTexture blueTargetTexture;
        [SerializeField]
        private Material blueMaterial;

        [SerializeField]
        private LayerMask purpleLayerMask;
        [SerializeField]
        private RenderTexture purpleTargetTexture;
        [SerializeField]
        private Material purpleMaterial;


        // Start is called before the first frame update
        void Start()
        {
            // GetComponentInChildren also searches this GameObject; with no camera, the method
            // returns before it reads the pathfinder.
            if (GetComponentInChildren<Camera>() == false)
            {
                return;
            }


            // This runs only once, so changing npcColor later does not update the camera or the
            // material.
            switch (GetComponent<NPCPathfinder>().npcColor)
            {
                case NPCPathfinder.NPCColor.Red:
                    GetComponentInChildren<Camera>().cullingMask = redLayerMask;
                    GetComponentInChildren<Camera>().targetTexture = redTargetTexture;
                    GetComponentInChildren<MeshRenderer>().material = redMaterial;
                    break;
                case NPCPathfinder.NPCColor.Green:
                    GetComponentInChildren<Camera>().cullingMask = greenLayerMask;
                    GetComponentInChildren<Camera>().targetTexture = greenTargetTexture;
                    GetComponentInChildren<MeshRenderer>().material = greenMaterial;
                    break;
                case NPCPathfinder.NPCColor.Blue:
                    GetComponentInChildren<Camera>().cullingMask = blueLayerMask;
                    GetComponentInChildren<Camera>().targetTexture = blueTargetTexture;
                    GetComponentInChildren<MeshRenderer>().material = blueMaterial;
                    break;
                case NPCPathfinder.NPCColor.Purple:
                    GetComponentInChildren<Camera>().cullingMask = purpleLayerMask;
                    GetComponentInChildren<Camera>().targetTexture = purpleTargetTexture;
                    GetComponentInChildren<MeshRenderer>().material = purpleMaterial;
                    break;
                default:
                    break;
            }
        }
    }
}
