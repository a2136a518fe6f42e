/*
 * Shows the camera's helpers: it forwards shakes and position changes and animates a direction
 * arrow on screen. Start parks the arrow's root 5 units left of where it was placed in the scene.
 * ArrowFadeIn and ArrowFadeOut only change the destination, and LateUpdate eases the root toward
 * it each frame. LateUpdate also turns the arrow along the line from the target car's checkpoint
 * to the car. GetInstance finds the single scene instance on first use and caches it.
 */
using System;
using UnityEngine;
[Serializable]
public class CameraManager : MonoBehaviour
{
	[NonSerialized]
    static CameraManager instance;
	public SmoothFollow smoothFollow;
	public CameraShake camShake;
	public Car carTargetScript;
	public GameObject camDirectionArrow;
	private Transform camDirectionArrowTransform;
	public GameObject offscreenDirectionArrow;
	public Vector3 arrowDestPos;
	public Vector3 arrowOriginalPos;
	public Vector3 arrowOuterPos;
	public Transform directionArrowRootTransform;
	public CameraManager()
	{
	}
	public virtual void Start()
	{
		// Both saved positions start from the scene placement. Only the outer one is then moved 5
		// units on x, so the arrow starts off to the side and slides in after ArrowFadeIn.
		arrowOuterPos = arrowOriginalPos = directionArrowRootTransform.position;
		arrowOuterPos.x = arrowOuterPos.x - 5;
		directionArrowRootTransform.position = arrowOuterPos;
		arrowDestPos = arrowOuterPos;
		camDirectionArrowTransform = camDirectionArrow.transform;
	}

	public virtual void ArrowFadeOut()
	{
		arrowDestPos = arrowOuterPos;
	}

	public virtual void ArrowFadeIn()
	{
		arrowDestPos = arrowOriginalPos;
	}

	public virtual void LateUpdate()
	{
		if(carTargetScript && carTargetScript.destinationCheckpoint)
		{
			Vector3 pointAPos = carTargetScript.transform.position;
			Vector3 pointBPos = carTargetScript.destinationCheckpoint.transform.position;
			float y = carTargetScript.transform.position.y;
			// Putting both points at the car's height and then raising the checkpoint by 1 gives
			// the look vector a y of -1. For a car at (0,2,0) and a checkpoint at (10,5,0), the
			// vector is (-10,-1,0).
			pointAPos.y = pointBPos.y = y;
			pointBPos.y = pointBPos.y + 1;
			UnityEngine.Quaternion targetRotation = Quaternion.LookRotation(pointAPos - pointBPos);
			// A Slerp factor of deltaTime * 3 eases the turn instead of snapping it: at 60 fps
			// each frame closes about 5% of the remaining angle.
			camDirectionArrowTransform.rotation = Quaternion.Slerp(camDirectionArrowTransform.rotation, targetRotation, Time.deltaTime * 3.0f);
		}
		// This runs even with no car or checkpoint, so a fade in or out keeps moving. At 60 fps
		// each frame covers about 1.8% of the remaining distance and never quite arrives.
		directionArrowRootTransform.position = Vector3.Lerp(directionArrowRootTransform.position, arrowDestPos, Time.deltaTime * 1.1f);
	}

	public virtual void SetPosition(Vector3 pos)
	{
		transform.position = pos;
	}

	public virtual void Shake(float amount)
	{
		camShake.Shake(amount);
	}

	/// <summary>
	/// Returns null, after a log message, when no instance exists. The result stays cached until
	/// OnApplicationQuit clears it.
	/// </summary>
	public static CameraManager GetInstance()
	{
		if(null == instance)
		{
			instance = (CameraManager)UnityEngine.Object.FindObjectOfType(typeof(CameraManager));
			if(null == instance)
			{
				UnityEngine.Debug.Log("Could not locate a CameraManager object. You have to have exactly one instance in the scene.");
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
