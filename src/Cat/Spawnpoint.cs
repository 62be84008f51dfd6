/*
 * Runs a timed spawn phase each time a map loads or play mode starts. SpawnAnimationActive is true
 * for spawnAnimationDuration seconds, and then PlayerControlStart fires. The handlers are
 * subscribed only while the component is enabled, and disabling it clears the flag.
 */
using System;
using System.Collections;
using UnityEngine;

public class Spawnpoint : MonoBehaviour
{
    public static Action PlayerControlStart;
    public static bool SpawnAnimationActive { get; private set; }

    [SerializeField] private float spawnAnimationDuration = 0.5f;

    private void OnEnable()
    {
        PolyMap.MapManager.PolyMapLoadedAction += OnPolyMapLoaded;
        RoomEditor.PlayModeActivatedAction += StartSpawnAnimation;
    }

    private void OnDisable()
    {
        PolyMap.MapManager.PolyMapLoadedAction -= OnPolyMapLoaded;
        RoomEditor.PlayModeActivatedAction -= StartSpawnAnimation;

        SpawnAnimationActive = false;
    }

    private void OnPolyMapLoaded(string mapName)
    {
        StartSpawnAnimation();
    }

    private void StartSpawnAnimation()
    {
        // Restarts the timer when a new trigger arrives, so two phases never overlap.
        StopAllCoroutines();
        StartCoroutine(SpawnAnimation());
    }

    private IEnumerator SpawnAnimation()
    {
        SpawnAnimationActive = true;
        yield return new WaitForSeconds(spawnAnimationDuration);
        SpawnAnimationActive = false;

        PlayerControlStart?.Invoke();
    }
}
