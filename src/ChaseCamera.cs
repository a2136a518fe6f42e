/*
 * Follows a target in LateUpdate, easing toward a point fixed in the target's local frame while
 * always looking at the target. Holding the Action Camera button switches to a reverse offset in
 * front of the target. That offset's sideways shift is re-rolled at start and on every release, so
 * each action view comes from a new side.
 */
using System;
using UnityEngine;

[Serializable]
public class ChaseCamera : MonoBehaviour
{
    public Transform target;
    public Vector3 targetPoint;
    public Car targetCar;
    public Vector3 offsetPosition;
    private Vector3 offsetPositionReverse;
    public float smoothMove = 1f;
    public float smoothRotate = 1f;
    private float reverseXoffset = 4f;

    public bool actionCamButton;

    public virtual void Start()
    {
        offsetPositionReverse = offsetPosition;
        // The reverse view sits 7 units ahead along the target's z and 0.5 up, with x random
        // within ±reverseXoffset (±4).
        offsetPositionReverse.z = 7;
        offsetPositionReverse.y = 0.5f;
        offsetPositionReverse.x = UnityEngine.Random.Range(-reverseXoffset, reverseXoffset);
    }

    public virtual void LateUpdate()
    {
        if (!target)
            return;

        if (Input.GetButtonUp("Action Camera"))
            offsetPositionReverse.x = UnityEngine.Random.Range(-reverseXoffset, reverseXoffset);

        if (Input.GetButton("Action Camera"))
            targetPoint = target.position + target.TransformDirection(offsetPositionReverse);
        else
            targetPoint = target.position + target.TransformDirection(offsetPosition);
        
        // Each frame closes Time.deltaTime × smoothMove of the gap, for example 0.016 × 1 ≈ 1.6%;
        // the look rotation snaps instantly.
        transform.position = Vector3.Lerp(transform.position, targetPoint, Time.deltaTime * smoothMove);
        transform.LookAt(target);
    }

    public virtual void Main() { }
}
