/*
 * Animates a pooled lava drop. Each enable gives it a random size and tilt and grows it in; after
 * 1.5 s it shrinks and returns to ObjectPools under its object name. Its physics runs only while a
 * camera sees it.
 */
using System.Collections;
using UnityEngine;

public class LavaFallDrop : MonoBehaviour
{
    float timeToLive = 1.5f;

    float scaleYStrech = 1.5f;

    float rotationRandomization = 15.5f;

    float scaleMultiplierMax = 1.8f;
    float scaleMultiplierMin = 0.6f;

    float scaleMultiplier;

    void OnEnable()
    {
        scaleMultiplier = Random.Range(scaleMultiplierMin, scaleMultiplierMax);

        transform.rotation = Quaternion.identity;
        transform.Rotate(new Vector3(0, 0, Random.Range(-rotationRandomization, rotationRandomization)));

        StartCoroutine(SpawnAnimation());

        Invoke("StartDeathAnimation", timeToLive);
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    void OnBecameVisible()
    {
        GetComponent<Rigidbody2D>().simulated = true;
    }

    void OnBecameInvisible()
    {
        GetComponent<Rigidbody2D>().simulated = false;
    }

    IEnumerator SpawnAnimation()
    {
        transform.localScale = Vector3.zero;

        // Growth runs at 9.5 per second, taking about 0.1 s. With multiplier 1, the last frames
        // approach x 1 and y 1.5, because y is stretched by 1.5.
        for (float t = 0; t < 1; t += Time.deltaTime * 9.5f)
        {
            transform.localScale = new Vector3(t * scaleMultiplier, t * scaleMultiplier * scaleYStrech, transform.localScale.z);

            yield return new WaitForEndOfFrame();
        }
    }

    void StartDeathAnimation()
    {
        // StartCoroutine needs an active object, so a drop disabled before its timer fires does
        // not start the death animation.
        if (gameObject.activeSelf)
        {
            StartCoroutine(DeathAnimation());
        }
    }

    IEnumerator DeathAnimation()
    {
        for (float t = 1; t > 0; t -= Time.deltaTime * 4.5f)
        {
            // Height also loses a fifth of the stretch: at t 1 with multiplier 1, x is 1 and y is
            // 1.2. t falls at 4.5 per second, so the shrink takes about 0.22 s.
            transform.localScale = new Vector3(t * scaleMultiplier, t * scaleMultiplier * scaleYStrech - t * scaleYStrech / 5f, transform.localScale.z);

            yield return new WaitForEndOfFrame();
        }

        ObjectPools.PlaceGameObjectIntoPool(gameObject, gameObject.name);
    }
}
