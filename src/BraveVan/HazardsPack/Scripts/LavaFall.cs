/*
 * Runs a repeating spawn cycle. The hole sprite targets its closed scale for three quarters of the
 * interval and its open scale for the last quarter, then pooled lava drops spawn in bursts while
 * visible. Update eases the sprite toward that target each frame. Disabling stops the cycle, and
 * re-enabling restarts it.
 */
using System.Collections;
using UnityEngine;

public class LavaFall : MonoBehaviour
{
    bool visible = true;

    int spawnCycleLoopCount = 15;
    float spawnCycleLoopFrequency = 0.1f;
    int spawnCycleLoopSpawnAmount = 3;

    float timeBetweenSpawnCycles = 5;

    float spawnSpread = 0.8f;

    Vector3 holeOpenScale = new Vector3(0.2f, 0.2f, 0.2f);
    Vector3 holeClosedScale = new Vector3(0.02f, 0.02f, 0.02f);

    [SerializeField] Transform holeSpriteTransform;
    Vector3 holeSpriteTargetScale;

    bool started;

    void Start()
    {
        started = true;
        StartCoroutine(SpawnCycle());
    }

    void OnEnable()
    {
        // OnEnable runs before Start on first activation, so this flag keeps the cycle from
        // starting twice.
        if (started)
            StartCoroutine(SpawnCycle());
    }

    void Update()
    {
        holeSpriteTransform.localScale = Vector3.Lerp(holeSpriteTransform.localScale, holeSpriteTargetScale, Time.deltaTime * 5.5f);
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    void OnBecameVisible()
    {
        visible = true;
    }

    void OnBecameInvisible()
    {
        visible = false;
    }

    IEnumerator SpawnCycle()
    {
        holeSpriteTargetScale = holeClosedScale;

        // With the 5-second interval this waits 3.75 s closed, then 1.25 s open.
        yield return new WaitForSeconds(timeBetweenSpawnCycles / 4f * 3);

        holeSpriteTargetScale = holeOpenScale;

        yield return new WaitForSeconds(timeBetweenSpawnCycles / 4f);

        for (int cycleLoopCount = 0; cycleLoopCount < spawnCycleLoopCount; cycleLoopCount++)
        {
            holeSpriteTargetScale = holeOpenScale;

            // When not visible, an iteration neither spawns nor waits, so the remaining iterations
            // pass within one frame.
            if (visible)
            {
                for (int i = 0; i < spawnCycleLoopSpawnAmount; i++)
                {
                    if (visible)
                    {
                        var fallDrop = ObjectPools.GetGameObjectFromPool("Lava Fall Drop");
                        fallDrop.transform.parent = transform;

                        // The x offset is random within ±0.8.
                        fallDrop.transform.position = transform.position + new Vector3(Random.Range(-spawnSpread, spawnSpread), 0, 0);
                    }
                }

                yield return new WaitForSeconds(spawnCycleLoopFrequency);
            }
        }

        StartCoroutine(SpawnCycle());
    }
}
