/*
 * Animates a line between this object and a dash target. DrawLineToTarget grows the line from the
 * target back to this object, then tracks both ends until the target is gone. ResetLine retracts
 * it into this object, and ResetLineInstant collapses it at once. While animating, points are
 * pushed one unit along z.
 */
using UnityEngine;

public class DashTarget : MonoBehaviour
{
	[SerializeField]
	private LineRenderer lineRenderer;

	private void OnEnable()
	{
		ResetLineInstant();
	}

	private void OnDisable()
	{
		StopAllCoroutines();
	}

	public void DrawLineToTarget(Transform target)
	{
		StartCoroutine(DrawLineToTargetCoroutine(target));
	}
	private System.Collections.IEnumerator DrawLineToTargetCoroutine(Transform target)
	{
		// Progress grows by eight times the frame time. At 60 fps each step adds about 0.133, so
		// the growth takes about 8 frames, roughly an eighth of a second.
		for(float i = 0; i < 1f; i += Time.deltaTime * 8f)
		{
			if(!target)
			{
				ResetLine();
				yield break;
			}

			lineRenderer.SetPositions(new Vector3[]{Vector3.Lerp(target.position, transform.position, i) + Vector3.forward, target.position + Vector3.forward});
			
			yield return new WaitForEndOfFrame();
		}

		// Ends without a reset once the target is destroyed, leaving the last positions drawn.
		while(target)
		{
			lineRenderer.SetPositions(new Vector3[]{transform.position + Vector3.forward, target.position + Vector3.forward});

			yield return new WaitForEndOfFrame();
		}
	}

	public void ResetLine()
	{
		// Stops a running draw coroutine so the two never write the line at the same time.
		StopAllCoroutines();
		StartCoroutine(ResetLineCoroutine());
	}
	private System.Collections.IEnumerator ResetLineCoroutine()
	{
		// The retraction starts from the line's second point, the target end of the line.
		var startPosition = lineRenderer.GetPosition(1);
		for(float i = 0; i < 1f; i += Time.deltaTime * 8f)
		{
			lineRenderer.SetPositions(new Vector3[]{Vector3.Lerp(startPosition, transform.position, i) + Vector3.forward, transform.position + Vector3.forward});
			
			yield return new WaitForEndOfFrame();
		}

		ResetLineInstant();
	}

	private void ResetLineInstant()
	{
		StopAllCoroutines();
		lineRenderer.SetPositions(new Vector3[]{transform.position, transform.position});
	}
}
