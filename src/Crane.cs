/*
 * Turns the object about its up axis at a random speed that is re-rolled after random intervals of
 * 1 to 13 seconds, so it swings irregularly and sometimes stops.
 */
using System;
using UnityEngine;

[Serializable]
public class Crane : MonoBehaviour
{
    private float nextChangeTime;
    private float angularSpeed;
    private float angularRange = 13f;

    public virtual void Start()
    {
        this.SetAngularSpeed();
        this.SetNextTime();
    }

    public virtual void Update()
    {
        if (Time.time > nextChangeTime)
        {
            this.SetAngularSpeed();
            this.SetNextTime();
        }

        transform.Rotate(Vector3.up * Time.deltaTime * angularSpeed);
    }

    public virtual void SetAngularSpeed()
    {
        angularSpeed = UnityEngine.Random.Range(-angularRange, angularRange);
        // Speeds under 4°/s in either direction become 0; that is 8 of the 26-unit range, so about
        // 31% of rolls give a pause instead of a crawl.
        if (Mathf.Abs(angularSpeed) < 4)
            angularSpeed = 0;
    }

    public virtual void SetNextTime()
    {
        nextChangeTime = Time.time + UnityEngine.Random.Range(1f, 13f);
    }

    public virtual void Main() { }
}
