using System.Collections.Generic;
using UnityEngine;

public class ObjectPools : MonoBehaviour
{
    private static ObjectPools instance = null; // Reference this script because for some reason I made the spawn methods static
    [SerializeField] private GameObject[] startingPoolObjects; // objects to start from
    /// <summary>
    /// Index 0 of each list is the template; objects are taken from the end, so index 0 is never
    /// handed out.
    /// </summary>
    private static Dictionary<string, List<GameObject>> pools = new Dictionary<string, List<GameObject>>(); // Key (Pool Type) : Value (Pool)
    private static int startingPoolAmount = 100; // How big pools should be (Will not resize)

    /// <summary>
    /// instance must be set before any object is reset, since resetting parents it under this
    /// object.
    /// </summary>
    private void Awake() // Awake so everything is ready for Start()
    {
        instance = this;
        foreach (GameObject o in startingPoolObjects)
        {
            CreatePool(o.name, o);
        }
    }

    private void OnDisable() // Clear dictionary
    {
        foreach (List<GameObject> pool in pools.Values) // Probably not necessary but who cares
        {
            for (int i = 1; i < pool.Count; i++) // 1 Because 0 is the example object we use to spawn the other objects
            {
                Destroy(pool[i]);
            }
            pool.Clear();
        }
        pools.Clear();
    }

    public static bool CheckIfPoolExists(string poolName) // See if pool exists, Useless but exists anyway
    {
        if (pools.ContainsKey(poolName))
        {
            return true;

        }

        return false;
    }

    private static void CreatePool(string poolName, GameObject exampleObject = null) // Create a pool in the dictionary
    {
        if (CheckIfPoolExists(poolName)) return; // If pool already exists just don't create it again
        List<GameObject> poolList = new List<GameObject>(); 
        // The pool is added first so PlaceGameObjectIntoPool can find it.
        pools.Add(poolName, poolList); // Add pool in a key (poolName) value (list) 
        if (exampleObject != null) // Check if there is an exampleObject to instantiate so the pool isn't an empty one
        {
            // The example becomes index 0 and is deactivated; with 100 this gives the example plus
            // 99 clones.
            PlaceGameObjectIntoPool(exampleObject, poolName); // Add example object
            for (int i = 0; i < startingPoolAmount - 1; i++) // Add the rest of startingPoolammount - 1 so i.e 5 = 4 more
            {
                PlaceGameObjectIntoPool(Instantiate(exampleObject), poolName); // Insantiate
            }
        }
    }

    public static GameObject GetGameObjectFromPool(string poolName) // Get the pool without a custom spawn point
    {
        return GetGameObjectFromPool(poolName, Vector2.zero);
    }

    public static GameObject GetGameObjectFromPool(string poolName, Vector2 spawnPosition) // Spawn objects and finds one in the pool
    {
        if (!CheckIfPoolExists(poolName))
        {
            return null;
        }

        // More than one entry means a spare exists besides the template.
        if (pools[poolName].Count > 1)
        {
            GameObject g = pools[poolName][pools[poolName].Count - 1];
            pools[poolName].RemoveAt(pools[poolName].Count - 1);
            g.transform.SetParent(null, true); // Reparent
            g.transform.position = spawnPosition; // Set spawn pos
            g.SetActive(true);
            return g;
        }

        // Only the template is left, so a clone is returned and the pool never drops below one
        // entry. Returning the clone later adds it, so a list can grow past startingPoolAmount.
        GameObject g0 = Instantiate(pools[poolName][0], spawnPosition, pools[poolName][0].transform.rotation);
        // Restores the template's name, layer, tag and transform on the clone.
        ResetGameObject(g0, pools[poolName]); // Update the object
        g0.transform.SetParent(null, true); // Reparent
        g0.transform.position = spawnPosition; // Set spawn pos
        g0.SetActive(true);
        return g0;
    }

    private static void ResetGameObject(GameObject g, List<GameObject> pool) // Set the default values on the object (some may be unnecessary)
    {
        if (pool.Count > 0)
        {
            g.name = pool[0].gameObject.name;
            g.transform.localPosition = pool[0].transform.localPosition;
            g.transform.localRotation = pool[0].transform.localRotation;
            g.transform.localScale = pool[0].transform.localScale;
            g.layer = pool[0].layer;
            g.tag = pool[0].tag;
            if (g.GetComponent<Rigidbody2D>())
            {
                g.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            }
            g.transform.SetParent(instance.gameObject.transform); // Parent under object pool. Always.
        }
    }

    public static void PlaceGameObjectIntoPool(GameObject g, string poolName) // Place an object in a specific pool
    {
        if (!CheckIfPoolExists(poolName))
        {
            Debug.LogError("[ObjectPools] Pool doesn't exist!");
            return;
        }
        // The first object into an empty pool is the template itself, with nothing to copy from.
        if (pools[poolName].Count != 0) // Prevents null reference exceptions
        {
            ResetGameObject(g, pools[poolName]);
        }
        pools[poolName].Add(g);
        g.SetActive(false);
    }
}
