/*
 * Shakes its object: a shake of the given size starts at once and dies away within a second. While
 * it lasts the local position is offset at random, within the current size, around the resting
 * position, which is restored when it ends.
 */
using UnityEngine;

[System.Serializable]
public class CameraShake : MonoBehaviour
{
	public float shakeDuration = 1f;

	private float shakeAmount;
	private float shakeStartTime;
	private bool shaking;
	private Vector3 restPosition;

	public virtual void Shake(float amount)
	{
		if (!shaking)
			restPosition = transform.localPosition;
		shakeAmount = amount;
		shakeStartTime = Time.time;
		shaking = true;
	}

	public virtual void LateUpdate()
	{
		if (!shaking)
			return;
		// The size falls linearly to nothing over shakeDuration.
		float size = shakeAmount * (1f - (Time.time - shakeStartTime) / shakeDuration);
		if (size > 0)
		{
			transform.localPosition = restPosition + Random.insideUnitSphere * size;
		}
		else
		{
			transform.localPosition = restPosition;
			shaking = false;
		}
	}
}
