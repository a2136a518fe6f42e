/*
 * Holds one tyre-mark section: its position, normal, left and right edge points, and intensity.
 */
using UnityEngine;

[System.Serializable]
public class markSection
{
	public Vector3 pos ;
	public Vector3 normal ;
	public Vector3 posl;
	public Vector3 posr;
	
	public float intensity ;
	/// <summary>
	/// Starts at -1 until an index is assigned.
	/// </summary>
	public int lastIndex = -1;

}
