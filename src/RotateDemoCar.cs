/*
 * Spins transform t about the world up axis by speed per second.
 */
using UnityEngine;

[System.Serializable]
public class RotateDemoCar : MonoBehaviour {
	
	public Transform t;
	public float speed;

	public virtual void LateUpdate () {
	
		t.RotateAround(Vector3.up, Time.deltaTime * speed);
	}
}
