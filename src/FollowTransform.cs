/*
 * Each frame it copies the target's position, and its forward direction when faceForward is set,
 * onto this object.
 */
using UnityEngine;

[System.Serializable]
public class FollowTransform : MonoBehaviour
{
	public Transform targetTransform;
	public bool faceForward;
	
	private Transform thisTransform;
	
	public virtual void Start()
	{
		// Caches the transform for Update. targetTransform must be assigned, or Update fails.
		thisTransform=transform;
	}
	
	public virtual void Update()
	{
		thisTransform.position=targetTransform.position;
		if(faceForward)thisTransform.forward=targetTransform.forward;
	}
	
	public virtual void Main()
	{
	}
}
