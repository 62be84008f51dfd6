/*
 * Each frame places this object on the cat's centre, then shifts it along z by zOffset.
 */
using UnityEngine;
using Cat;
using PolyMap;

public class MoveToCatCenter : MonoBehaviour
{
    [SerializeField] private CatPartManager catPartManager;
    [SerializeField] private float zOffset;

    void Update()
    {
        transform.position = catPartManager.GetCatCenter();
        transform.position += new Vector3(0, 0, zOffset);
    }
}
