/*
 * Plays the climb sound at a random pitch between 2 and 3.2, but only if no other instance is
 * flagged as playing. The instance that started the sound clears the shared flag when disabled.
 */
using UnityEngine;
using Cat;

public class CatClimbEffect : MonoBehaviour
{
	[SerializeField] private AudioSource audioSource;
	private static bool playing = false;
	private bool setPlay = false;

    private void Start()
    {
		if (!playing)
        {
			setPlay = true;
			playing = true;
			audioSource.Play();

			audioSource.pitch = Random.Range(2f, 3.2f);
		}
    }

	private void OnDisable()
    {
		if (setPlay)
		{
			playing = false;
		}
	}
}
