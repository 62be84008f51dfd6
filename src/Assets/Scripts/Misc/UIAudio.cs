/*
 * Plays short UI sounds through one AudioSource held by the static instance stored in Start. Each
 * Effect value picks a clip by its position in the inspector list, from PrimaryClick at 0 to
 * ShortClick at 4, so the list order must match the enum order. The int overload lets callers pass
 * the effect as a number.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIAudio : MonoBehaviour
{
    private static UIAudio instance;

    [SerializeField]
    private List<AudioClip> clips;

    private AudioSource audioSource;

    public enum Effect
    {
        PrimaryClick,
        SecondaryClick,
        TertiaryClick,
        NegativeClick,
        ShortClick,
    }

    void Start()
    {
        instance = this;

        audioSource = GetComponent<AudioSource>();
    }

    public void PlayAudio(int index)
    {
        try
        {
            // Casting an int to the enum does not check its range. A value with no matching case
            // leaves the previously assigned clip in place and plays it again.
            PlayAudio((Effect)index);
        }
        catch(System.Exception e)
        {
            Debug.LogError(string.Format("Couldn't convert {0} to the Effect enum. More info below.", index));
            Debug.LogError(e);
        }
    }

    public static void PlayAudio(Effect effect)
    {
        // Calls made before Start has stored an instance return without sound.
        if (!instance) return;

        try
        {
            // A list with fewer clips than the chosen index throws here, and the error is logged
            // rather than passed on.
            switch (effect)
            {
                case Effect.PrimaryClick:
                    instance.audioSource.clip = instance.clips[0];
                    break; 
                case Effect.SecondaryClick:
                    instance.audioSource.clip = instance.clips[1];
                    break;
                case Effect.TertiaryClick:
                    instance.audioSource.clip = instance.clips[2];
                    break;
                case Effect.NegativeClick:
                    instance.audioSource.clip = instance.clips[3];
                    break;
                case Effect.ShortClick:
                    instance.audioSource.clip = instance.clips[4];
                    break;
            }

            instance.audioSource.Play();
        }
        catch (System.Exception e)
        {
            Debug.LogError(string.Format("Couldn't play sound effect {0}. More info below.", effect));
            Debug.LogError(e);
        }
    }

    public static bool IsPlayingAudio()
    {
        return instance.audioSource.isPlaying;
    }
}
