/*
 * A billboard that turns toward the main camera every frame and fades its material's alpha. Start
 * caches the camera and makes the object fully transparent. FadeIn waits the given delay and
 * FadeOut starts at once; both must be run with StartCoroutine. TurnOff makes the object invisible
 * at once and stops every coroutine running on this component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
[Serializable]
public class LookAtCamera : MonoBehaviour
{
	public LookAtCamera()
	{
		fadeInSpeed = 0.4f;
		fadeOutSpeed = 0.7f;
	}
	public Transform cam;
	public float alpha;
	public float fadeInSpeed;
	public float fadeOutSpeed;
	public virtual void Start()
	{
		cam = Camera.main.transform;
		alpha = 0;
		UnityEngine.Color newColor = renderer.material.color;
		newColor.a = alpha;
		renderer.material.color = newColor;
	}

	public virtual System.Collections.IEnumerator FadeIn(float delay)
	{
		yield return new UnityEngine.WaitForSeconds(delay);
		Color c;
		while(renderer.material.color.a < 1f)
		{
			// At fadeInSpeed 0.4, going from 0 to 1 takes about 2.5 seconds. FadeOut at 0.7 takes
			// about 1.4 seconds.
			float a = renderer.material.color.a + (Time.deltaTime * fadeInSpeed);
			c = renderer.material.color;
			c.a = a;
			renderer.material.color = c;
			yield return null;
		}
		// The last step can go past 1, so alpha is set exactly to 1 when the loop ends.
		c = renderer.material.color;
		c.a = 1f;
		renderer.material.color = c;
	}

	public virtual void TurnOff()
	{
		UnityEngine.Color newColor = renderer.material.color;
		newColor.a = 0f;
		renderer.material.color = newColor;
		StopAllCoroutines();
	}

	public virtual System.Collections.IEnumerator FadeOut()
	{
		Color c;
		while(renderer.material.color.a > 0)
		{
			float a = renderer.material.color.a - (Time.deltaTime * fadeOutSpeed);
			c = renderer.material.color;
			c.a = a;
			renderer.material.color = c;
			yield return null;
		}
		c = renderer.material.color;
		c.a = 0;
		renderer.material.color = c;
	}

	public virtual void Update()
	{
		transform.LookAt(cam);
	}

	public virtual void Main()
	{
	}

}
