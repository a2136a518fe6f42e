/*
 * Plays the attached AudioSource when something hits this object faster than 1 unit per second, at
 * most once every 0.3 seconds.
 */
using UnityEngine;

// plays a collision sound when something hits this prop hard enough

[System.Serializable]
public class PropCollision : MonoBehaviour 
{
	// only play collision sounds on interval
	private float lastCollisionTime;
	private float nextAllowedCollisionTime;
	private float nextColIntervalTime;

   public PropCollision()
    {
       nextColIntervalTime = 0.3f;
    }

	// Use this for initialization
	void Start () 
	{
		lastCollisionTime = Time.time;
		nextAllowedCollisionTime = Time.time;
	}

	void OnCollisionEnter(Collision collision)
	{
		if(Time.time > nextAllowedCollisionTime)
		{
			if(collision.relativeVelocity.magnitude > 1)
			{
				// Volume grows with impact speed, e.g. 3 gives 0.7; the cooldown below restarts
				// even after soft hits that play nothing.
				audio.volume = 0.4f + collision.relativeVelocity.magnitude * 0.1f;
				audio.Play();
			}
			
			nextAllowedCollisionTime = Time.time + nextColIntervalTime;
		}
	}
}
