/*
 * Animates a set of named child transforms between stored expressions, each of which gives a
 * target position, rotation, scale and sprite per element name. Awake builds the name-to-transform
 * lookup, and Start snaps to the start expression. All three TransitionToExpression overloads lead
 * into one coroutine, which is restarted on each call. Once another manager is set as MirrorFrom,
 * every transition started on that manager is replayed here with the same expression and time.
 */
using System.Collections;
using System;
using Cat;
using System.Collections.Generic;
using UnityEngine;

namespace DOOFUS
{
	public class ExpressionManager : MonoBehaviour
	{
		[SerializeField] private bool scaleThisTransform;
		[SerializeField] private AnimationCurve scaleAnimationCurve;
		// Keep a reference to the running coroutines
		private Coroutine transitionCoroutine;
		
		// Faster data-storing with dictionary, but the editing experience is a lot better with lists...
		private Dictionary<string, Transform> elements = new Dictionary<string, Transform>();
		[SerializeField] private List<string> elementsKeys;
		[SerializeField] private List<Transform> elementsValues;
		
		[SerializeField] private List<Expression> expressions;
		private int lastExpressionIndex = 0;
		private int startExpression = 0;
		
		public int GetLastExpressionIndex() => lastExpressionIndex;
		
		/// <summary>
		/// Setting it also resets lastExpressionIndex, so the index reads correctly even before
		/// Start applies the expression.
		/// </summary>
		public int StartExpression {
			get {
				return startExpression;
			}
			set {
				lastExpressionIndex = value;
				startExpression = value;
			}
		}

		private ExpressionManager mirrorFrom;
		public ExpressionManager MirrorFrom {
			get {
				return mirrorFrom;
			}
			// Unsubscribes from the previous source before switching, so only one source drives
			// this manager; the source's last index is copied so it is reported at once.
			set {
				if (mirrorFrom) {
					mirrorFrom.TransitionAction -= TransitionToExpression;
				}
				mirrorFrom = value;
				if (mirrorFrom) {
					lastExpressionIndex = mirrorFrom.lastExpressionIndex;
					mirrorFrom.TransitionAction += TransitionToExpression;
				}
			}
		}

		/// <summary>
		/// Raised at the start of each transition coroutine with its expression and time; mirroring
		/// managers subscribe their own TransitionToExpression here.
		/// </summary>
		private Action<Expression, float> TransitionAction;
		
		// Called when the object with this component is enabled in the scene
		private void Awake()
		{
			// Keys and values pair by index, so both lists need the same length, and a repeated
			// key makes Dictionary.Add throw.
			for (int i = 0; i < elementsKeys.Count; i++) {
				elements.Add(elementsKeys[i], elementsValues[i]);
			}
		}

		// Called after Awake() when the object becomes enabled (i.e. visible)
		public void Start()
		{
			// With time 0 the animation loop is skipped, and a coroutine runs synchronously up to
			// its first yield, so the start expression is fully applied within this call.
			TransitionToExpression(StartExpression, 0f);
		}



		public void StartTransformScale() {
			StartCoroutine(TransformScale());
		}

		IEnumerator TransformScale() {
			if (scaleThisTransform) {
				gameObject.GetComponent<CatPartDynamicScaler>().enabled = false;
				Vector3 endScale = transform.localScale;
				transform.localScale = Vector3.zero;
				// Stepping by four times deltaTime makes the grow-in last about 0.25 seconds; the
				// dynamic scaler is switched off meanwhile and back on afterwards.
				for (float t = 0; t < 1f; t += Time.deltaTime*4) {
					transform.localScale = Vector3.Lerp(Vector3.zero, endScale, scaleAnimationCurve.Evaluate(t));
					yield return new WaitForEndOfFrame();
				}
				gameObject.GetComponent<CatPartDynamicScaler>().enabled = true;
			}
		}


		/// <summary>
		/// Transitions to a new expression.
		/// </summary>
		/// <param name="expression">An Expression class.</param>
		/// <param name="time">Transition time, in seconds.</param>
		public void TransitionToExpression(Expression expression, float time = 0.1f)
		{
			// Stop any ongoing transitions
			if (transitionCoroutine != null)
			{
				StopCoroutine(transitionCoroutine);
			}
			transitionCoroutine = StartCoroutine(TransitionToExpressionCoroutine(expression, time));
		}
		
		/// <summary>
		/// Only the first expression with a matching name is used; an unknown name does nothing.
		/// </summary>
		public void TransitionToExpression(string expressionName, float time = 0.1f)
		{
			foreach(Expression expression in expressions) {
				if(expression.name == expressionName) {
					TransitionToExpression(expression, time);
					break;
				}
			}
		}
		
		
		public void TransitionToExpression(int expressionIndex, float time = 0.1f)
		{
			TransitionToExpression(expressions[expressionIndex], time);
		}
		
		
		// Transitions the transforms to new values over a specified time
		private IEnumerator TransitionToExpressionCoroutine(Expression expression, float time)
		{
			TransitionAction?.Invoke(expression, time);
			
			List<Element> elementsOfThisExpression = new List<Element>();
			List<Transform> transformsOfElementsOfThisExpression = new List<Transform>();
			// Populate lists first
			foreach (Element element in expression.elements) {
				// Elements with no matching name, or whose transform has been destroyed, are
				// skipped, so an expression may drive only some parts.
				if (elements.ContainsKey(element.name) && elements.TryGetValue(element.name, out Transform transform) && transform) {
					elementsOfThisExpression.Add(element);
					transformsOfElementsOfThisExpression.Add(transform);
				}
			}

			// Then do the transforms...
			if (time > 0) {
				for (float transit = 0f; transit < time; transit += Time.deltaTime) {
					for (int i = 0; i < elementsOfThisExpression.Count; i++) {
						var eleRef = elementsOfThisExpression[i];
						var transformRef = transformsOfElementsOfThisExpression[i]; 
						
						var prevPos = transformRef.localPosition;
						// Each frame lerps from the current value rather than the starting one,
						// with a factor that grows with elapsed time and is clamped at 1 by Lerp.
						// Example: with time 0.1 and multiplier 2, the factor reaches 1 at transit
						// 0.05 and the element already sits on its target. The local z is kept.
						transformRef.localPosition = Vector3.Lerp(prevPos, new Vector3(eleRef.position.x, eleRef.position.y, transformRef.localPosition.z), transit * eleRef.transitionSpeedMultiplier / time);
						
						// Rotation is read and written in world space, unlike position and scale.
						var prevRot = transformRef.rotation.eulerAngles;
						var newRot = new Vector3(Mathf.LerpAngle(prevRot.x, eleRef.rotation.x, transit * eleRef.transitionSpeedMultiplier / time), Mathf.LerpAngle(prevRot.y, eleRef.rotation.y, transit * eleRef.transitionSpeedMultiplier / time), Mathf.LerpAngle(prevRot.z, eleRef.rotation.z, transit * eleRef.transitionSpeedMultiplier / time));
						transformRef.rotation = Quaternion.Euler(newRot.x, newRot.y, newRot.z);
						
						var prevScale = transformRef.localScale;
						transformRef.localScale = Vector3.Lerp(prevScale, eleRef.scale, transit * eleRef.transitionSpeedMultiplier / time);
						
						transformRef.GetComponentInChildren<SpriteRenderer>().sprite = eleRef.sprite;
					}
					
					yield return new WaitForEndOfFrame(); // Wait for the next frame
				}
			}

			// Snaps every element exactly onto its target, covering both the final partial frame
			// and the time <= 0 case.
			for (int i = 0; i < elementsOfThisExpression.Count; i++) {
				var eleRef = elementsOfThisExpression[i];
				var transformRef = transformsOfElementsOfThisExpression[i];
				
				transformRef.localPosition = new Vector3(eleRef.position.x, eleRef.position.y, transformRef.localPosition.z);
				transformRef.rotation = Quaternion.Euler(eleRef.rotation.x, eleRef.rotation.y, eleRef.rotation.z);
				transformRef.localScale = eleRef.scale;
				transformRef.GetComponentInChildren<SpriteRenderer>().sprite = eleRef.sprite;
			}

			// Gives -1 when the expression is not in this manager's own list.
			lastExpressionIndex = expressions.IndexOf(expression);
		}
	}
}
