/*
 * When a cat part or a player-controlled ice block enters the trigger, refills the cat's health,
 * marks the checkpoint as passed and records its current ability as the checkpoint ability. For a
 * cat part, the cat's components are found up its parent chain. For an ice block, they come from
 * its cat reference. Each checkpoint plays its activation sound once.
 */
using UnityEngine;

public class Checkpoint : MonoBehaviour
{
	private bool activationAudioPlayed;

	private void OnTriggerEnter2D(Collider2D t)
	{
		if(t.gameObject.GetComponent<Cat.CatPart>())
		{
			t.gameObject.GetComponentInParent<Cat.CatHealth>().RefillHealth();
			t.gameObject.GetComponentInParent<Cat.CatPartManager>().CheckpointPassed = true;
			t.gameObject.GetComponentInParent<Cat.CatControls>().AbilityAtCheckpoint = t.gameObject.GetComponentInParent<Cat.CatControls>().CurrentAbility;

			PlayActivationAudio();
		}
		if(t.gameObject.GetComponent<IceBlock>() && t.gameObject.GetComponent<IceBlock>().playerControlling)
		{
			t.gameObject.GetComponent<IceBlock>().cat.GetComponent<Cat.CatHealth>().RefillHealth();
			t.gameObject.GetComponent<IceBlock>().cat.GetComponent<Cat.CatPartManager>().CheckpointPassed = true;
			t.gameObject.GetComponent<IceBlock>().cat.GetComponent<Cat.CatControls>().AbilityAtCheckpoint = t.gameObject.GetComponent<IceBlock>().cat.GetComponent<Cat.CatControls>().CurrentAbility;

			PlayActivationAudio();
		}
	}

	private void PlayActivationAudio()
	{
		if(!activationAudioPlayed)
		{
			// The activation sound comes from the fourth child (index 3) of the checkpoint.
			transform.GetChild(3).GetComponent<AudioSource>().Play();
			activationAudioPlayed = true;
		}
	}
}
