/*
 * Fades its own material's alpha at a speed the caller chooses and sets isFading while a fade
 * runs. Start caches the material and makes it fully opaque. The fades are coroutines started by
 * the caller. StopImmediately halts them where they are and leaves isFading as it was.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
[Serializable]
public class MaterialFade : MonoBehaviour
{
	public MaterialFade()
	{
		speed = 1f;
	}
	private Material myMaterial;
	public Color myColor;
	private float speed;
	public bool isFading;
	public virtual void Start()
	{
		myMaterial = renderer.material;
		SetVisible(true);
	}

	public virtual void SetVisible(bool visible)
	{
		Color c;
		if(visible)
		{
			c = myMaterial.color;
			c.a = 1f;
			myMaterial.color = c;
		}
		else
		{
			c = myMaterial.color;
			c.a = 0f;
			myMaterial.color = c;
		}
	}

	public virtual System.Collections.IEnumerator FadeOut(float fadeSpeed)
	{
		isFading = true;
		speed = fadeSpeed;
		Color c;
		while(myMaterial.color.a > 0)
		{
			// At a fadeSpeed of 2, a full fade from 1 to 0 takes about half a second. The last
			// step can go below 0, and the line after the loop corrects it.
			float a = myMaterial.color.a - (Time.deltaTime * speed);
			c = myMaterial.color;
			c.a = a;
			myMaterial.color = c;
			yield return null;
		}
		c = myMaterial.color;
		c.a = 0f;
		myMaterial.color = c;
		isFading = false;
	}

	public virtual System.Collections.IEnumerator FadeIn(float fadeSpeed)
	{
		isFading = true;
		speed = fadeSpeed;
		Color c;
		while(myMaterial.color.a < 1.0f)
		{
			float a = myMaterial.color.a + (Time.deltaTime * speed);
			c = myMaterial.color;
			c.a = a;
			myMaterial.color = c;
			yield return null;
		}
		c = myMaterial.color;
		c.a = 1.0f;
		myMaterial.color = c;
		isFading = false;
	}

	public virtual void StopImmediately()
	{
		StopAllCoroutines();
	}

	public virtual bool IsFading()
	{
		return isFading;
	}

	public virtual void Main()
	{
	}

}
