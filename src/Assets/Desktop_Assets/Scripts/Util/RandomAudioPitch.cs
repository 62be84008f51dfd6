using UnityEngine;

// Changes the pitch of an AudioSource randomly between a min and max value.

[RequireComponent(typeof(AudioSource))]
public class RandomAudioPitch : MonoBehaviour
{
    [Range(-3, 3)] public float minPitch = 1f;
    [Range(-3, 3)] public float maxPitch = 1f;
    void Awake()
    {
        GetComponent<AudioSource>().pitch = Random.Range(minPitch, maxPitch);
    }
}
