/*
 * Places one plane at the next checkpoint and fades it as a tracked car gets close. SetCheckpoint
 * moves, lowers and rescales the plane from the checkpoint's transform. SetCar turns on the
 * distance-based fading in Update. UnsetCar turns it off and parks the plane far below the scene.
 * Start must run before Update or UnsetCar, because both use myTransform, which Start sets.
 */
using System;
using UnityEngine;
[Serializable]
public class CheckpointBlinkPlane : MonoBehaviour
{
	public CheckpointBlinkPlane()
	{
		fadeDistance = 15f;
		preFadeOutDistance = 5f;
	}
	[NonSerialized]
    static CheckpointBlinkPlane instance;
	private Car car;
	private Transform carTransform;
	private Transform myTransform;
	private float distanceToCar;
	private float fadeDistance;
	private float preFadeOutDistance;
	public virtual void Start()
	{
		myTransform = transform;
	}

	public virtual void SetCheckpoint(Transform t, Vector3 scale)
	{
		transform.position = t.position;
		Vector3 newScale;
		// The plane sits 1.4 units below the checkpoint's pivot.
		float y = transform.position.y - 1.4f;
		Vector3 newPosition = transform.position;
		newPosition.y = y;
		transform.position = newPosition;
		transform.rotation = t.rotation;
		newScale = scale;
		// The plane's width is 65% of the given scale and its height is 2.1 times it. Z is
		// unchanged.
		newScale.x = newScale.x * 0.65f;
		newScale.y = newScale.y * 2.1f;
		transform.localScale = newScale;
	}

	public virtual void SetCar(Car c, Transform t)
	{
		car = c;
		carTransform = t;
	}

	public virtual void UnsetCar()
	{
		carTransform = null;
		car = null;
		myTransform.position = new Vector3(0, -100, 0);
	}

	public virtual void Update()
	{
		// With no car, alpha keeps whatever value it last had.
		if(null == car)
		{
			return;
		}
		distanceToCar = Vector3.Distance(myTransform.position, carTransform.position);
		Color oldColor;
		if(distanceToCar < fadeDistance + preFadeOutDistance)
		{
			// With the defaults of 15 and 5, a distance of 20 gives alpha 1, 12.5 gives 0.5, and
			// anything at or under 5 gives 0. Past 20 the else branch keeps the plane opaque.
			float a = Mathf.Clamp01((distanceToCar - preFadeOutDistance) / fadeDistance);
			oldColor = renderer.material.color;
			oldColor.a = a;
			renderer.material.color = oldColor;
		}
		else
		{
			oldColor = renderer.material.color;
			oldColor.a = 1f;
			renderer.material.color = oldColor;
		}
	}

	public static CheckpointBlinkPlane GetInstance()
	{
		if(null == instance)
		{
			instance = (CheckpointBlinkPlane)UnityEngine.Object.FindObjectOfType(typeof(CheckpointBlinkPlane));
			if(null == instance)
			{
				UnityEngine.Debug.Log("Could not locate a CheckpointBlinkPlane object. You have to have exactly one instance in the scene.");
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
