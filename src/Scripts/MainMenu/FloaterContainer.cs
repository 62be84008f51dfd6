/*
 * Eases its object's scale toward a target set by the static ScaleUp and ScaleDown. Those act on
 * the last instance to run Awake, and do nothing if there is none.
 */
using UnityEngine;

public class FloaterContainer : MonoBehaviour
{
	private static FloaterContainer instance;

	[SerializeField]
	private Vector3 scaledUpScale = Vector3.one;

	[SerializeField]
	private Vector3 scaledDownScale = new Vector3(0.8f, 0.8f, 0.8f);

	[SerializeField]
	private float scaleSpeed = 5f;

	private Vector3 targetScale = Vector3.one;

	private void Awake()
	{
		instance = this;
		targetScale = base.transform.localScale;
	}

	private void Update()
	{
		// Each frame closes unscaledDeltaTime times scaleSpeed of the remaining gap. For example,
		// 0.02 × 5 closes 10%. Unscaled time keeps it moving when timeScale is 0.
		base.transform.localScale = Vector3.Lerp(base.transform.localScale, targetScale, Time.unscaledDeltaTime * scaleSpeed);
	}

	public static void ScaleUp()
	{
		if (instance)
		{
			instance.targetScale = instance.scaledUpScale;
		}
	}

	public static void ScaleDown()
	{
		if (instance)
		{
			instance.targetScale = instance.scaledDownScale;
		}
	}
}
