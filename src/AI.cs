/*
 * The computer driver of a car. It steers toward the car's destination point, gives full throttle
 * below the waypoint's speed limit (scaled by the cup's AI speed modifier) and none above, and puts
 * a car back on the track when it has not moved for a while. With aiEnabled off it only steers, so
 * the player's car rolls to a stop after the finish.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class AI : MonoBehaviour
{
	public bool aiEnabled;
	// Seconds a car may stand before it is put back.
	public float stuckTimeout = 4f;
	// Distance a car must cover to count as moving.
	public float stuckDistance = 1f;

	private Car car;
	private Vector3 stuckCheckPosition;
	private float stuckTime;

	public virtual void Awake()
	{
		car = (Car)GetComponent(typeof(Car));
		ResetAIStuckTime();
	}

	public virtual void Update()
	{
		if (!car.raceStarted)
		{
			// The stuck time counts only while the race runs.
			ResetAIStuckTime();
			return;
		}

		// Steering follows the angle to the destination point in the car's own frame.
		Vector3 relative = transform.InverseTransformPoint(car.destinationPoint);
		float angle = Mathf.Atan2(relative.x, relative.z) * Mathf.Rad2Deg;
		car.steeringInput = Mathf.Clamp(angle / car.maxSteeringAngle, -1f, 1f);

		if (!aiEnabled)
		{
			car.motorInput = 0;
			return;
		}

		car.motorInput = (car.speed < car.speedLimiter * car.aiSpeedModifier) ? 1f : 0f;

		if (Vector3.Distance(transform.position, stuckCheckPosition) > stuckDistance)
		{
			ResetAIStuckTime();
		}
		else if (Time.time > stuckTime)
		{
			car.ResetCar();
			ResetAIStuckTime();
		}
	}

	public virtual void ResetAIStuckTime()
	{
		stuckCheckPosition = transform.position;
		stuckTime = Time.time + stuckTimeout;
	}

	public virtual IEnumerator EnableAI(bool value)
	{
		yield return null;
		aiEnabled = value;
	}
}
