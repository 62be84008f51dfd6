using UnityEngine;

/// <summary>
/// Consolidates mesh filters spawned from tile rendering by combining them together into one mesh. Reduces draw calls
/// This sacrifices being able to rotate and scale each tile individually.
/// This uses Unity's built in combine meshes function.
/// </summary>

public class CombineMeshes : MonoBehaviour
{
    private void Combine()
    {
        foreach (Transform v in transform)
        {
            v.position += transform.position;
        }

        MeshFilter[] filters = GetComponentsInChildren<MeshFilter>();

        // Index 0 is this object's own filter, which receives the result, so only the children get
        // slots.
        CombineInstance[] combine = new CombineInstance[filters.Length - 1];

        int i = 0;
        for (int f = 1; f < filters.Length; f++)
        {
            if (filters[f].sharedMesh == null) continue;
            combine[i].mesh = filters[f].sharedMesh;
            combine[i++].transform = filters[f].transform.localToWorldMatrix;
            filters[f].GetComponent<Renderer>().enabled = false;
        }
        // Children with no mesh were skipped, so trim the unused tail; e.g. 5 children with 1
        // empty leaves 4 entries.
        System.Array.Resize(ref combine, i);
        GetComponent<MeshFilter>().mesh = new Mesh();
        GetComponent<MeshFilter>().mesh.CombineMeshes(combine);
        // The combined mesh takes the first child's material, so at least one child filter is
        // needed.
        GetComponent<Renderer>().material = filters[1].GetComponent<Renderer>().sharedMaterial;
    }
}
