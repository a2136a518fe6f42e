/*
 * Simulates one raycast wheel on each physics step. A downward ray finds the ground, and the hit
 * gives a spring force from how far the suspension is compressed, damping along the wheel's up
 * axis, and forward and sideways friction that blend toward slip friction as the slip values grow.
 * All of these forces are summed and applied to the root Rigidbody at the contact point. The
 * wheel's speed either feeds the Car motor, when driven, or follows the ground. Main must run
 * before the first FixedUpdate because it caches the Rigidbody, the child named Graphic and the
 * circumference that the step relies on.
 */
using System;
using UnityEngine;

[Serializable]
public class Wheel : MonoBehaviour
{
    public float mass = 1f;
    public float wheelRadius;
    public float suspensionRange;
    public float suspensionForce;
    public float suspensionDamp;
    public float compressionFrictionFactor;
    public float sidewaysFriction;
    public float sidewaysDamp;
    public float sidewaysSlipVelocity;
    public float sidewaysSlipForce;
    public float sidewaysSlipFriction;
    public float sidewaysStiffnessFactor;
    public float forwardFriction;
    public float forwardSlipVelocity;
    public float forwardSlipForce;
    public float forwardSlipFriction;
    public float forwardStiffnessFactor;
    public float frictionSmoothing = 1f;

    public RaycastHit hit;
    public int hitLayer;

    private Rigidbody parent; // Parent's Rigidbody component
    private Transform graphic; // Wheel's graphic child object

    private float wheelCircumference; // Wheel's axle to edge circumference
    private float usedSideFriction;
    private float usedForwardFriction;

    public float sideSlip;
    public float forwardSlip;

    public Car car;
    public bool driven;
    public float speed;
    public bool brake;
    public bool skidbrake;
    public Transform myTransform;
    public int lastSkidMark = -1;
    public bool isGrounded;
    /// <summary>
    /// Start inverts this, so the ray hits every layer except layer 8.
    /// </summary>
    public int layerMask = 1 << 8;
    private Vector3 down;
    private Vector3 velocityAtTouch;
    private float compression;
    private Vector3 force;
    private Vector3 t;
    private Vector3 shockDrag;
    private float forwardDifference;
    private float newForwardFriction;
    private Vector3 forwardForce;
    private float sidewaysDifference;
    private float newSideFriction;
    private Vector3 sideForce;
    private Vector3 sideDrag;

    public virtual void Start()
    {
        myTransform = transform;
        layerMask = ~layerMask;
    }

    public virtual void FixedUpdate()
    {
        down = myTransform.TransformDirection(Vector3.down);
        // Raycast goes from the wheel's center downwards
        if (UnityEngine.Physics.Raycast(myTransform.position, down, out hit, suspensionRange + wheelRadius, layerMask)
            // No wheel suspension/damping/forces should be generated if the wheel is casting on this's vehicle's Trigger collider
            // Unlucky casting therefore setting wheels' isGrounded to true, can cause the car to be able to drive on air, just for a moment or so
            // If that happens, try making the raycast shorter distance, using hit.distance < X, or generate your own method (you could use raycaster array before each wheel)
            && hit.collider.transform.root != myTransform.root
            ) {
            // Wheel is grounded

            // For simplicity, the above is approximately the same as: hit.distance < suspensionRange + wheelRadius

            velocityAtTouch = parent.GetPointVelocity(hit.point); // Get the velocity of the body at the point where this wheel and terrain meet

            // Worked example: with suspensionRange 0.5, wheelRadius 0.5 and hit.distance 0.75, the
            // ratio is 0.75 and compression becomes 0.25. It is 1 with the wheel center on the
            // ground and 0 at full extension.
            compression = hit.distance / (suspensionRange + wheelRadius);
            compression = -compression + 1; // Don't apply to scalar attributes such as suspensionForce... it's done vector-wise

            force = -down * compression * suspensionForce;

            t = myTransform.InverseTransformDirection(velocityAtTouch);

            t.z = 0;
            t.x = 0; // This creates a damping force that acts in the opposite direction of suspension
            // Only the contact velocity along the wheel's local y axis is kept, so this drag
            // resists suspension motion without slowing the car.
            shockDrag = myTransform.TransformDirection(t) * -suspensionDamp;

            // Ground speed under the wheel minus the wheel's own rolling speed; a nonzero value
            // means the tyre is slipping forward or backward.
            forwardDifference = myTransform.InverseTransformDirection(velocityAtTouch).z - speed;

            // Mathf.Lerp clamps its t to 0..1, so once forwardSlip squared reaches 1 the friction
            // is fully forwardSlipFriction.
            newForwardFriction = Mathf.Lerp(forwardFriction, forwardSlipFriction, forwardSlip * forwardSlip);

            // compressionFrictionFactor 0 ignores compression, and 1 scales friction by it fully,
            // so a lightly loaded wheel grips less.
            newForwardFriction = Mathf.Lerp(newForwardFriction, newForwardFriction * compression, compressionFrictionFactor);
            if (frictionSmoothing > 0)
                usedForwardFriction = (Mathf.Lerp(usedForwardFriction, newForwardFriction, Time.fixedDeltaTime / frictionSmoothing));
            else
                usedForwardFriction = newForwardFriction;

            forwardForce = myTransform.TransformDirection(new Vector3(0, 0, -forwardDifference)) * usedForwardFriction;

            // Slip blends a force-based ratio with a velocity-based ratio, weighted by
            // forwardStiffnessFactor; the result feeds the friction blend on the next step.
            forwardSlip = Mathf.Lerp(forwardForce.magnitude / forwardSlipForce, 
                                     forwardDifference / forwardSlipVelocity, forwardStiffnessFactor);
            
            // The wheel has no sideways rolling speed, so the whole lateral contact velocity
            // counts as slip.
            sidewaysDifference = myTransform.InverseTransformDirection(velocityAtTouch).x;
            newSideFriction = Mathf.Lerp(sidewaysFriction, sidewaysSlipFriction, sideSlip * sideSlip);
            newSideFriction = Mathf.Lerp(newSideFriction, newSideFriction * compression, compressionFrictionFactor);

            if (frictionSmoothing > 0)
                usedSideFriction = (Mathf.Lerp(usedSideFriction, newSideFriction, Time.fixedDeltaTime / frictionSmoothing));
            else
                usedSideFriction = newSideFriction;

            sideForce = myTransform.TransformDirection(new Vector3(-sidewaysDifference, 0, 0)) * usedSideFriction;
            sideSlip = Mathf.Lerp(sideForce.magnitude / sidewaysSlipForce, sidewaysDifference / sidewaysSlipVelocity, sidewaysStiffnessFactor);

            t = myTransform.InverseTransformDirection(velocityAtTouch);
            t.z = 0;
            t.y = 0; // This creates a damping force that acts in the opposite direction of friction
            sideDrag = myTransform.TransformDirection(t) * -sidewaysDamp;

            // Apply forces
            parent.AddForceAtPosition(force + shockDrag + forwardForce + sideForce + sideDrag, hit.point);

            if (driven)
                car.AddForceOnMotor(forwardDifference * usedForwardFriction * Time.fixedDeltaTime);
            else
                speed += forwardDifference;

            if (brake)
                speed *= 0.25f;

            // Adjust graphics
            graphic.position = myTransform.position + down * (hit.distance - wheelRadius);
            isGrounded = true;
            hitLayer = hit.transform.gameObject.layer;
        }
        else
        {
            // Wheel is not grounded

            graphic.position = myTransform.position + down * suspensionRange;

            isGrounded = false;
            // -1 marks the wheel as airborne for code reading hitLayer.
            hitLayer = -1;
        }
        // Rotation
        graphic.Rotate(360 * (speed / wheelCircumference) * Time.fixedDeltaTime, 0, 0);
    }

    public virtual void Main()
    {
        // This must run before FixedUpdate; otherwise parent and graphic are unset there and
        // wheelCircumference is 0, which makes the rotation divide by zero.
        parent = transform.root.rigidbody;
        graphic = transform.FindChild("Graphic");
        wheelCircumference = wheelRadius * Mathf.PI * 2;
    }
}
