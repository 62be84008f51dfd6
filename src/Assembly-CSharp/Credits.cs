/*
 * Plays the credits. A full-screen image fades out, then this object scrolls upward with its speed
 * ramped from 0 towards 250. Scrolling stops once a tracked transform reaches mid-screen. Three
 * real-time seconds later the "Game" scene loads, and the cursor is shown if no joystick is
 * connected.
 */
using System.Collections;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Credits : MonoBehaviour
{
	private void Start()
	{
		base.StartCoroutine(this.IntroFade());
	}

	private IEnumerator IntroFade()
	{
		yield return new WaitForSecondsRealtime(1f);
		// Alpha falls by 0.5 per second, so a fully opaque image clears in about two seconds.
		while (this.fade.color.a > 0f)
		{
			Color color = this.fade.color;
			color.a -= Time.deltaTime * 0.5f;
			this.fade.color = color;
			yield return new WaitForEndOfFrame();
		}
		base.StartCoroutine(this.SpeedRamp(this.targetSpeed));
		this.started = true;
		yield break;
	}

	private IEnumerator SpeedRamp(float rampTo)
	{
		float rampFrom = this.speed;
		float f;
		// i advances by frame time, so the ramp takes about one second and the last value is just
		// short of rampTo, since Lerp is never called at i = 1.
		for (float i = 0f; i < 1f; i += Time.deltaTime)
		{
			f = Mathf.Lerp(rampFrom, rampTo, i);
			this.speed = f;
			yield return new WaitForEndOfFrame();
		}
		yield break;
	}

	private void Update()
	{
		if (!this.started || this.endReached)
		{
			return;
		}
		// Integer division halves the screen height before the float cast, so a height of 1081
		// gives 540.
		if (this.transformToMonitor.position.y < (float)(Screen.height / 2))
		{
			base.transform.position += new Vector3(0f, this.speed * Time.deltaTime, 0f);
		}
		else
		{
			this.transformToMonitor.position = new Vector3(this.transformToMonitor.position.x, (float)(Screen.height / 2), 0f);
			this.endReached = true;
		}
		// End is started only once, because endReached makes Update return early on later frames.
		if (this.endReached)
		{
			base.StartCoroutine(this.End());
		}
	}

	private IEnumerator End()
	{
		yield return new WaitForSecondsRealtime(3f);
		if (ReInput.controllers.joystickCount == 0)
		{
			Cursor.visible = true;
		}
		SceneManager.LoadScene("Game");
		yield break;
	}

	[SerializeField]
	private Image fade;

	[SerializeField]
	private Transform transformToMonitor;

	private float targetSpeed = 250f;

	private float speed;

	private bool started;

	private bool endReached;
}
