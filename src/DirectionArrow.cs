/*
 * Copies another arrow's local rotation in LateUpdate, so rotations set on that arrow during
 * Update show on this one in the same frame.
 */
using System;
using UnityEngine;

[Serializable]
public class DirectionArrow : MonoBehaviour
{
    private Transform myTransform;
    public Transform parentArrowTransform;

    public virtual void Start()
    {
        myTransform = transform;
    }

    public virtual void LateUpdate()
    {
        myTransform.localRotation = parentArrowTransform.localRotation;
    }

    public virtual void Main() { }
}
