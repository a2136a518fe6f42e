/*
 * Draws a sphere at this object's position in the Scene view, yellow normally and red when
 * selected.
 */
using UnityEngine;

[System.Serializable]
public class Spawnpoint : MonoBehaviour {
	float sphereRadius = 0.5f;

 	void OnDrawGizmos () 
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawSphere(this.transform.position, sphereRadius);
	}

	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawSphere(this.transform.position, sphereRadius);
	}
}
