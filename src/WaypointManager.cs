/*
 * Finds the waypoint flagged as the start, follows nextWaypoint links, and exposes one scene-wide
 * instance through a static field.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;

[System.Serializable]
public class WaypointManager : MonoBehaviour
{
	[System.NonSerialized]
	public static WaypointManager instance;
	
	public virtual GameObject GetNextWaypoint(GameObject current)
	{
		Waypoint waypoint=(Waypoint)current.GetComponent(typeof(Waypoint));
		// At the end of a path this returns the current waypoint, so a caller stays put. It needs
		// a Waypoint component on current.
		return (!waypoint.nextWaypoint)?current:waypoint.nextWaypoint.gameObject;
	}
	
	public virtual GameObject GetStartWaypoint()
	{
		GameObject[] waypoints=GameObject.FindGameObjectsWithTag("Waypoint");
		// Returns the first flagged object found. If several are flagged, the one returned depends
		// on the search order.
		foreach (GameObject cur in waypoints)
		{
			Waypoint curstate=(Waypoint)cur.GetComponent(typeof(Waypoint));
			if(curstate.startWaypoint)
			{
				return cur;
			}
		}
		
		Debug.Log("No Start waypoint defined!");
		return null;
	}
	
	public virtual void OnApplicationQuit()
	{
		// Clears the static reference so it does not outlive the session.
		instance=null;
	}
	
	public virtual void Main()
	{
		instance=((WaypointManager)FindObjectOfType(typeof(WaypointManager)));
		if(instance == null)
			Debug.Log("Could not locate a WaypointManager object. You have to have exactly one instance in the scene.");
	}
}
