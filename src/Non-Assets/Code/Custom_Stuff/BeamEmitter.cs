/*
 * Each frame, casts a 2D ray along the object's up axis and stretches a line renderer and an edge
 * collider from the object to the first hit on the mask, or to a point 200 units away when nothing
 * is hit. The hit effect is placed at the beam's end. Audio switches between a normal pair and an
 * ice pair of clips, and restarts only when the ice-hit state changes. Rotation comes from the
 * editable rotation field and is reapplied on item move and data-change events, unless a spinner
 * is turning the object.
 */
using UnityEngine;

[DataEditorComponent("EDITOR_DATAEDITOR_BEAMEMITTER_TITLE")]
public class BeamEmitter : MonoBehaviour
{
	[PolyMap.IgnoreWhenSaving][SerializeField]
	private LayerMask beamHitMask;
	[PolyMap.IgnoreWhenSaving][SerializeField]
	private LineRenderer line;
	[PolyMap.IgnoreWhenSaving][SerializeField]
	private EdgeCollider2D edgeCollider;
	[SerializeField]
	private GameObject hitEffect;
	[SerializeField]
	private AudioSource idleAudioSource;
	[SerializeField]
	private AudioSource hitAudioSource;
	[SerializeField]
	private AudioClip normalIdleClip;
	[SerializeField]
	private AudioClip iceIdleClip;
	[SerializeField]
	private AudioClip normalHitClip;
	[SerializeField]
	private AudioClip iceHitClip;

	[DataEditorSlider("GENERIC_UILABEL_ROTATION", 0f, 360f, true, false, true, false, 0, 90, 180, 270)]
	public float rotation;

	private bool usingSpinner;
	private bool hittingIce;
	private float maxBeamDistance = 200f;

	private System.Collections.IEnumerator Start()
	{
		// After the first frame ends, the beam collapses to a zero-length segment at the origin,
		// then both audio sources start with clips for the current state.
		yield return new WaitForEndOfFrame();
		line.SetPositions(new Vector3[]{transform.position, transform.position});
		edgeCollider.points = new Vector2[]{transform.position, transform.position};
		UpdateAudio();
	}

	private void OnEnable()
	{
		GetComponent<PolyMap.Item>().ItemMovedAction += _ => UpdateRotation();
		GetComponent<PolyMap.Item>().ItemMovedAction += _ => UpdateOriginPoint();
		GetComponent<PolyMap.Item>().ItemDataChangedAction += UpdateRotation;
		GetComponent<PolyMap.Item>().ItemDataChangedAction += UpdateOriginPoint;

		// Read only on enable: a nonzero spin speed makes later unforced rotation updates do
		// nothing, so the spinner keeps control.
		usingSpinner = GetComponent<Spinner>().zRotationSpeed != 0f;

		// Forced, so the saved rotation is applied once even when a spinner is running.
		UpdateRotation(true);
	}

	private void OnDestroy()
	{
		GetComponent<PolyMap.Item>().ItemMovedAction -= _ => UpdateRotation();
		GetComponent<PolyMap.Item>().ItemMovedAction -= _ => UpdateOriginPoint();
		GetComponent<PolyMap.Item>().ItemDataChangedAction -= UpdateRotation;
		GetComponent<PolyMap.Item>().ItemDataChangedAction -= UpdateOriginPoint;
	}

	private void Update()
	{
		CheckBeamEndPoint();
		UpdateOriginPoint();
	}

	private void CheckBeamEndPoint()
	{
		// The ray starts a quarter unit along up from the center, so colliders closer than that
		// are not reported.
		var hit = Physics2D.Raycast(transform.position + transform.up / 4f, transform.up, maxBeamDistance, beamHitMask);
		if(hit.transform)
		{
			UpdateBeamEndPoint(hit.point);
			// The name test sets hittingIce, and audio restarts only on a change of that flag, not
			// every frame.
			if(hit.transform.gameObject.name == "Cat Ice Block(Clone)")
			{
				if(!hittingIce)
				{
					hittingIce = true;
					UpdateAudio();
				}
			}
			else if(hittingIce)
			{
				hittingIce = false;
				UpdateAudio();
			}
		}
		else
		{
			UpdateBeamEndPoint(transform.up * maxBeamDistance + transform.position);
			if(hittingIce)
			{
				hittingIce = false;
				UpdateAudio();
			}
		}
	}

	private void UpdateOriginPoint()
	{
		line.SetPosition(0, transform.position);
		// Only the start point is rewritten and the end point is kept. A transform's own position
		// maps to (0,0) in its local space.
		edgeCollider.points = new Vector2[]{transform.InverseTransformPoint(transform.position), edgeCollider.points[1]};
	}

	private void UpdateBeamEndPoint(Vector2 endPoint)
	{
		// The comparison is in 2D, so a change in z alone does not redraw. An unchanged end skips
		// rebuilding the collider points.
		if(endPoint == (Vector2)line.GetPosition(1)) return;

		line.SetPosition(1, endPoint);
		// Edge collider points are local to the collider's transform, so the world end point is
		// converted first.
		edgeCollider.points = new Vector2[]{transform.InverseTransformPoint(transform.position), transform.InverseTransformPoint(endPoint)};
		hitEffect.transform.position = endPoint;
	}

	/// <summary>
	/// Parameterless overload that the item events and move lambdas call. It never forces the
	/// update.
	/// </summary>
	private void UpdateRotation()
	{
		UpdateRotation(false);
	}

	private void UpdateRotation(bool forceUpdate)
	{
		if(!usingSpinner || forceUpdate)
		{
			transform.eulerAngles = new Vector3(0, 0, rotation);
		}
	}

	private void UpdateAudio()
	{
		// Both sources are stopped before the clips are swapped. Both then replay from the start.
		idleAudioSource.Stop();
		hitAudioSource.Stop();

		if(hittingIce)
		{
			idleAudioSource.clip = iceIdleClip;
			hitAudioSource.clip = iceHitClip;
		}
		else
		{
			idleAudioSource.clip = normalIdleClip;
			hitAudioSource.clip = normalHitClip;
		}

		idleAudioSource.Play();
		hitAudioSource.Play();
	}
}
