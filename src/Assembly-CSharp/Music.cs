/*
 * Plays a queue of audio clips one at a time on the AudioSource beside it, fading out before each
 * change and back in after it. Start records the single instance and queues a first track. Each
 * Update restores the volume when no fade is running and, if the queue has clips and no switch is
 * under way, starts a coroutine that fades to zero, swaps and plays the clip, then fades back up.
 * The static QueueTrack and EndMusic reach the queue through the instance set in Start. When room
 * settings load, the room's music is queued only in Edit mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RSSystem;

public class Music : MonoBehaviour
{
    [SerializeField] private AudioClip[] tracks = new AudioClip[0];
    /// <summary>
    /// Index into tracks; QueueTrack logs an error and queues nothing when tracks has fewer than 8
    /// entries.
    /// </summary>
    private int startingTrack = 7;
    private List<AudioClip> queue = new List<AudioClip>();
    private static Music instance;
    /// <summary>
    /// True from the start of a switch until its fade-in ends, so CheckQueue never runs two
    /// switches at once.
    /// </summary>
    private static bool switching = false;
    private static bool fading = false;
    private static AudioSource audioSource;

    public static float volumeMultiplier = 1f;
    static float maxVolume = 0.5f;
    static float musicFadeSpeed = 1.5f;
    /// <summary>
    /// Unscaled target of the last finished fade; Update multiplies it by volumeMultiplier, so a
    /// multiplier change takes effect between fades.
    /// </summary>
    static float lastFadeTarget = 0;

    void Start()
    {
        instance = this;
        switching = false;
        fading = false;
        audioSource = gameObject.GetComponent<AudioSource>();
        audioSource.volume = 0;

        QueueTrack(startingTrack);
    }

    private void OnEnable()
    {
        RoomSettings.RoomSettingsLoadedAction += QueueRoomTrack;
    }

    private void OnDisable()
    {
        RoomSettings.RoomSettingsLoadedAction -= QueueRoomTrack;
    }

    void Update()
    {
        // Skipped during a fade so it doesn't overwrite the volume Fade sets each frame.
        if (!fading)
            audioSource.volume = lastFadeTarget * volumeMultiplier;

        CheckQueue();
    }

    private void QueueRoomTrack()
    {
        #region Removed Code for Speedrun Version

        if (RoomEditor.CurrentMode != RoomEditor.EditorMode.Edit)
        {
            return;
        }

        #endregion

        QueueTrack(RoomSettings.CurrentRoomSettings.musicID);
    }

    private void QueueAllTracks()
    {
        for (int i = 0; i < tracks.Length; i++)
        {
            QueueTrack(i);
        }
    }

    private void CheckQueue()
    {
        if (switching || queue.Count < 1)
            return;

        StartCoroutine(SwitchToNextTrackInQueue());
    }

    public static void QueueTrack(int id)
    {
        if (id < 0 || id >= instance.tracks.Length)
        {
            Debug.LogError("[Music] Track ID given was outside of range.");
            return;
        }

        instance.queue.Add(instance.tracks[id]);
    }

    public static void EndMusic()
    {
        // Stops any switch or fade in progress so they don't fight the fade-out below.
        instance.StopAllCoroutines();
        instance.StartCoroutine(instance.EndMusicCoroutine());
    }

    IEnumerator EndMusicCoroutine()
    {
        StartCoroutine(Fade(0));

        yield return new WaitUntil(() => !fading);

        queue.Clear();

        audioSource.clip = null;
        // Cleared here because a stopped switch coroutine never reached its own reset, which would
        // block CheckQueue for good.
        switching = false;
    }

    private IEnumerator SwitchToNextTrackInQueue()
    {
        if (switching)
            yield break;

        // A queued clip that is already playing is dropped with no fade, so queuing the current
        // track doesn't restart it.
        if (audioSource.clip == queue[0])
        {
            queue.RemoveAt(0);
            yield break;
        }

        switching = true;
        StartCoroutine(Fade(0));

        yield return new WaitUntil(() => !fading);

        audioSource.clip = queue[0];
        audioSource.Play();
        if (audioSource.clip)
        {
            Debug.Log($"[Music] Playing track: '{audioSource.clip.name}'.");
        }
        else
        {
            Debug.Log($"[Music] Playing nothing.");
        }

        queue.RemoveAt(0);
        StartCoroutine(Fade(maxVolume));

        yield return new WaitUntil(() => !fading);

        switching = false;
    }

    IEnumerator Fade(float fadeTo)
    {
        fading = true;
        float startingVolume = audioSource.volume;
        if (startingVolume == fadeTo)
        {
            fading = false;
            yield break;
        }

        // i rises by 1.5 × deltaTime per frame, e.g. 0.025 at 60 fps, so a fade takes 40 frames,
        // about 0.67 s.
        for (float i = 0; i < 1f; i += musicFadeSpeed * Time.deltaTime)
        {
            audioSource.volume = Mathf.Lerp(startingVolume, fadeTo * volumeMultiplier, i);
            yield return new WaitForEndOfFrame();
        }

        // Snaps to the exact target, since the loop stops before i reaches 1.
        lastFadeTarget = fadeTo;
        audioSource.volume = fadeTo * volumeMultiplier;
        fading = false;
    }
}
