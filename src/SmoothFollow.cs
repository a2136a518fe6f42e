/*
 * Moves the camera in LateUpdate so it follows the target's position for the current frame. In
 * normal mode it trails behind at distance and eases its height and yaw toward the target's. In
 * action mode it eases toward a point ahead of the target and looks back at it.
 * ResetActionCamPosition picks a new sideways offset, and ResetCam returns to normal mode.
 */
using UnityEngine;

[AddComponentMenu("Camera-Control/Smooth Follow")]
[System.Serializable]
public class SmoothFollow : MonoBehaviour
{
    public Transform target;
    public float distance = 10.0f;
    public float height = 5.0f;
    public float heightDamping = 2.0f;
    public float rotationDamping = 3.0f;
    Vector3 offsetPositionReverse;
    float reverseXoffset = 4.0f;
    Vector3 targetPoint;
    public float smoothMove = 2.0f;
    public float targetHeightOffset = 0.5f;
    Vector3 targetOffsetVector;
    public bool actionCamButton = false;

    public float wantedRotationAngle;
    public float wantedHeight;
    public float currentRotationAngle;
    public float currentHeight;
    public Quaternion currentRotation;

    void Start()
    {
        // Local offset for action mode: 7 ahead along the target's forward axis, 0.5 up and a
        // random sideways shift within ±reverseXoffset.
        offsetPositionReverse.z = 7;
        offsetPositionReverse.y = 0.5f;
        offsetPositionReverse.x = Random.Range(-reverseXoffset, reverseXoffset);
        targetOffsetVector = new Vector3(0f, targetHeightOffset, 0f);
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(targetPoint, 0.4f);
    }

    public virtual void ResetActionCamPosition()
    {
        offsetPositionReverse.x = Random.Range(-reverseXoffset, reverseXoffset);
    }

    public virtual void ResetCam()
    {
        actionCamButton = false;
    }

    void LateUpdate()
    {
        if (!target)
            return;

        // if actionCamButton is set the cam moves to the action cam position and looks at the target
        if (actionCamButton == true)
        {
            targetPoint = target.position + target.TransformDirection(offsetPositionReverse);
            // smooth transition to cam's rotation
            transform.position = Vector3.Lerp(transform.position, targetPoint, Time.deltaTime * smoothMove);
            transform.LookAt(target);
        }
        else
        {
            wantedRotationAngle = target.eulerAngles.y;
            wantedHeight = target.position.y + height;

            currentRotationAngle = transform.eulerAngles.y;
            currentHeight = transform.position.y;

            // smoothly interpolate between current and wanted cam/target
            currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, rotationDamping * Time.deltaTime);
            currentHeight = Mathf.Lerp(currentHeight, wantedHeight, heightDamping * Time.deltaTime);

            // Convert the angle into a rotation
            currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);

            // follow the car from behind
            transform.position = target.position;
            // Places the camera distance units behind the target along the smoothed yaw.
            transform.position -= currentRotation * Vector3.forward * distance;

            // set the height of the camera
            transform.position = new Vector3(transform.position.x, currentHeight, transform.position.z);
            // Aims slightly above the target's pivot, by targetHeightOffset.
            transform.LookAt(target.position + targetOffsetVector);
        }
    }
}
