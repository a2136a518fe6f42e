/*
 * Controls the alpha and visibility of one sliced UI sprite on this object. ToggleDisplay and
 * SetAlpha set the sprite at once. The fade coroutines set a start alpha and wait a frame. They
 * then step alpha by deltaTime times a speed, set the exact end value, and can send a message to
 * another object. The void overloads start their coroutine themselves; the IEnumerator overloads
 * must be started by the caller. All fades share one alpha field, so two fades running together
 * both change it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityScript;
[Serializable]
public class MenuBackgroundPlane : MonoBehaviour
{
	[NonSerialized]
    static MenuBackgroundPlane instance;
	/// <summary>
	/// This copy of the sprite's alpha is what every fade loop steps and tests.
	/// </summary>
	private float alpha;
	/// <summary>
	/// Upper alpha bound that fade-ins stop at and that ToggleDisplay restores.
	/// </summary>
	private float alphaMax;
	public UISlicedSprite sprite;
	public MenuBackgroundPlane()
	{
		alpha = 1.0f;
		alphaMax = 1.0f;
	}

	public virtual void Awake()
	{
		alpha = alphaMax;
		// Awake runs before any Start, so sprite is ready for other scripts that call in from
		// their Start.
		sprite = (UISlicedSprite)this.GetComponent(typeof(UISlicedSprite));
		UnityEngine.Color newColor = sprite.color;
		newColor.a = alpha;
		sprite.color = newColor;
	}

	public virtual void ToggleDisplay(bool value)
	{
		// Alpha is reset to full whether the sprite is being shown or hidden, so hiding and then
		// showing again brings it back opaque.
		alpha = alphaMax;
		UnityEngine.Color newColor = sprite.color;
		newColor.a = alpha;
		sprite.color = newColor;
		sprite.enabled = value;
	}

	public virtual void SetAlpha(float value)
	{
		// The sprite is enabled even when value is 0.
		sprite.enabled = true;
		alpha = value;
		UnityEngine.Color newColor = sprite.color;
		newColor.a = alpha;
		sprite.color = newColor;
	}

	/// <summary>
	/// Waits time seconds and then does the same as ToggleDisplay. The caller must start it with
	/// StartCoroutine.
	/// </summary>
	public virtual System.Collections.IEnumerator DelayedToggleDisplay(bool value, float time)
	{
		yield return new UnityEngine.WaitForSeconds(time);
		alpha = alphaMax;
		UnityEngine.Color newColor = sprite.color;
		newColor.a = alpha;
		sprite.color = newColor;
		sprite.enabled = value;
	}

	public virtual void SetSize(float value)
	{
		// Only the z scale changes; x and y stay as they were.
		UnityEngine.Vector3 newScale = transform.localScale;
		newScale.z = value;
		transform.localScale = newScale;
	}

	public virtual void FadeIn(float delayTime)
	{
		// Starts the fade itself without a callback, at the fixed rate of 0.5 per second.
		StartCoroutine_Auto(FadeIn(delayTime, null, null));
	}

	public virtual System.Collections.IEnumerator FadeIn(float delayTime, GameObject @object, string functionToCall)
	{
		// A delay of zero or less skips the wait, so the fade begins on the coroutine's first
		// step.
		if(delayTime > 0)
		{
			yield return new UnityEngine.WaitForSeconds(delayTime);
		}
		sprite.enabled = true;
		alpha = 0;
		UnityEngine.Color startColor = sprite.color;
		startColor.a = alpha;
		sprite.color = startColor;
		// Waits one frame at the starting alpha before the first step, so the first frame shown is
		// fully transparent.
		yield return null;
		while(alpha < alphaMax)
		{
			// At 0.5 per second, going from 0 to 1 takes about 2 seconds.
			alpha = alpha + (UnityEngine.Time.deltaTime * 0.5f);
			UnityEngine.Color stepColor = sprite.color;
			stepColor.a = alpha;
			sprite.color = stepColor;
			yield return null;
		}
		// The last step can go past alphaMax, so the end value is set exactly.
		alpha = alphaMax;
		UnityEngine.Color endColor = sprite.color;
		endColor.a = alpha;
		sprite.color = endColor;
		// The callback goes out only when an object is given. SendMessage calls functionToCall by
		// name on that object's components.
		if(null != @object)
		{
			@object.SendMessage(functionToCall);
		}
	}

	public virtual void FadeInWithSpeed(float delayTime, float speed)
	{
		StartCoroutine_Auto(FadeInWithSpeed(delayTime, speed, null, null));
	}

	/// <summary>
	/// Starts at alphaValue rather than 0. From 0.5 at speed 2 the fade takes about 0.25 seconds.
	/// An alphaValue at or above alphaMax skips the loop and settles at full alpha after one frame.
	/// </summary>
	public virtual System.Collections.IEnumerator FadeInWithSpeedFromAlpha(float delayTime, float speed, float alphaValue, GameObject @object, string functionToCall)
	{
		if(delayTime > 0)
		{
			yield return new UnityEngine.WaitForSeconds(delayTime);
		}
		sprite.enabled = true;
		alpha = alphaValue;
		UnityEngine.Color startColor = sprite.color;
		startColor.a = alpha;
		sprite.color = startColor;
		yield return null;
		while(alpha < alphaMax)
		{
			alpha = alpha + (UnityEngine.Time.deltaTime * speed);
			UnityEngine.Color stepColor = sprite.color;
			stepColor.a = alpha;
			sprite.color = stepColor;
			yield return null;
		}
		alpha = alphaMax;
		UnityEngine.Color endColor = sprite.color;
		endColor.a = alpha;
		sprite.color = endColor;
		if(null != @object)
		{
			@object.SendMessage(functionToCall);
		}
	}

	/// <summary>
	/// Same as the fixed-rate fade-in, but steps at the given speed. A speed of zero or less never
	/// lets the loop end.
	/// </summary>
	public virtual System.Collections.IEnumerator FadeInWithSpeed(float delayTime, float speed, GameObject @object, string functionToCall)
	{
		if(delayTime > 0)
		{
			yield return new UnityEngine.WaitForSeconds(delayTime);
		}
		sprite.enabled = true;
		alpha = 0;
		UnityEngine.Color startColor = sprite.color;
		startColor.a = alpha;
		sprite.color = startColor;
		yield return null;
		while(alpha < alphaMax)
		{
			alpha = alpha + (UnityEngine.Time.deltaTime * speed);
			UnityEngine.Color stepColor = sprite.color;
			stepColor.a = alpha;
			sprite.color = stepColor;
			yield return null;
		}
		alpha = alphaMax;
		UnityEngine.Color endColor = sprite.color;
		endColor.a = alpha;
		sprite.color = endColor;
		if(null != @object)
		{
			@object.SendMessage(functionToCall);
		}
	}

	public virtual void FadeOut(float delayTime)
	{
		StartCoroutine_Auto(FadeOut(delayTime, null, null));
	}

	public virtual System.Collections.IEnumerator FadeOut(float delayTime, GameObject @object, string functionToCall)
	{
		if(delayTime > 0)
		{
			yield return new UnityEngine.WaitForSeconds(delayTime);
		}
		sprite.enabled = true;
		// The fade-outs always start from 1, so fading a half-transparent sprite first jumps it to
		// opaque.
		alpha = 1.0f;
		UnityEngine.Color startColor = sprite.color;
		startColor.a = alpha;
		sprite.color = startColor;
		yield return null;
		while(alpha > 0)
		{
			// At 0.5 per second, going from 1 to 0 takes about 2 seconds.
			alpha = alpha - (UnityEngine.Time.deltaTime * 0.5f);
			UnityEngine.Color stepColor = sprite.color;
			stepColor.a = alpha;
			sprite.color = stepColor;
			yield return null;
		}
		alpha = 0;
		UnityEngine.Color endColor = sprite.color;
		endColor.a = alpha;
		sprite.color = endColor;
		if(null != @object)
		{
			@object.SendMessage(functionToCall);
		}
	}

	public virtual void FadeOutWithSpeed(float delayTime, float speed)
	{
		StartCoroutine_Auto(FadeOutWithSpeed(delayTime, speed, null, null));
	}

	/// <summary>
	/// Steps down at the given speed. A speed of zero or less never lets the loop end.
	/// </summary>
	public virtual System.Collections.IEnumerator FadeOutWithSpeed(float delayTime, float speed, GameObject @object, string functionToCall)
	{
		if(delayTime > 0)
		{
			yield return new UnityEngine.WaitForSeconds(delayTime);
		}
		sprite.enabled = true;
		alpha = 1.0f;
		UnityEngine.Color startColor = sprite.color;
		startColor.a = alpha;
		sprite.color = startColor;
		yield return null;
		while(alpha > 0)
		{
			alpha = alpha - (UnityEngine.Time.deltaTime * speed);
			UnityEngine.Color stepColor = sprite.color;
			stepColor.a = alpha;
			sprite.color = stepColor;
			yield return null;
		}
		alpha = 0;
		UnityEngine.Color endColor = sprite.color;
		endColor.a = alpha;
		sprite.color = endColor;
		if(null != @object)
		{
			@object.SendMessage(functionToCall);
		}
	}

	/// <summary>
	/// Same lazy lookup as the other managers: it logs and returns null when no instance exists,
	/// and caches the result until OnApplicationQuit.
	/// </summary>
	public static MenuBackgroundPlane GetInstance()
	{
		if(null == instance)
		{
			instance = (MenuBackgroundPlane)UnityEngine.Object.FindObjectOfType(typeof(MenuBackgroundPlane));
			if(null == instance)
			{
				UnityEngine.Debug.Log("Could not locate a MenuBackgroundPlane object. You have to have exactly one instance in the scene.");
			}
		}
		return instance;
	}

	public virtual void OnApplicationQuit()
	{
		instance = null;
	}

	public virtual void Main()
	{
	}

}
