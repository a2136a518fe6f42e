/*
 * Lets a waypoint draw its path segment, drive-through gate and links as editor gizmos, and turn
 * its settings into or out of a "#"-separated "key:value" string. GetData rebuilds the string
 * through CreateData each time it is called. Loading takes two calls: SetData stores the string,
 * then ProcessData parses it into the fields. The linked waypoint and checkpoint are kept only as
 * names in tmpNextWaypoint and tmpNextCheckpoint, and the object references are left as they are.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;

[System.Serializable]
public class Waypoint : MonoBehaviour
{
	public bool startWaypoint;
	public Waypoint nextWaypoint;
	public Waypoint nextCheckpoint;
	public float speedLimit;
	public bool isCheckpoint;
	public Material[] materials;
	public float distanceToNext;
	/// <summary>
	/// Defaults to -1 until a value is assigned or loaded.
	/// </summary>
	public int waypointNumber=-1;
	/// <summary>
	/// This is a half-width in units of localScale.x. The gate edges are driveThroughCenter ±
	/// driveThroughWidth.
	/// </summary>
	public float driveThroughWidth=0.45f;
	public float driveThroughCenter;
	
	private string exportData=string.Empty;
	private string tmpNextWaypoint=string.Empty;
	private string tmpNextCheckpoint=string.Empty;
	public Vector3 lathOffset;

	public virtual void OnDrawGizmos()
	{
		// Returns before drawing when there is no next waypoint, so the last waypoint of a path
		// shows no gizmos.
		if(!nextWaypoint) return;
		
		//visualize waypoint segments
		float offset = -0.5f;
		// Draws two parallel rails at local x -0.5 and then +0.5, because offset grows by 1 on
		// each pass.
		for (int i = 0;i < 2; i++)
		{
			Gizmos.color=Color.cyan;
			Vector3 a=transform.TransformPoint(new Vector3(offset,-0.5f,0));
			Gizmos.DrawSphere(a,0.3f);
			Vector3 b=nextWaypoint.transform.TransformPoint(new Vector3(offset,-0.5f,0));
			Gizmos.DrawSphere(b,0.3f);
			float dist=Vector3.Distance(a,b);
			// This gives one yellow marker per 9 units. For example, dist 30 gives 3 markers
			// spaced 30/4 = 7.5 apart, so the end spheres are not repeated.
			int numPoints=(int)(dist/9);
			Vector3 directionN=Vector3.Normalize(b-a);
			Gizmos.color=Color.yellow;
			for (int j = 0;j < numPoints; j++)
			{
				Gizmos.DrawSphere(a+directionN*((j+1)*(dist/(numPoints+1))),0.3f);
			}
			offset += 1;
		}
		
		Gizmos.color=Color.cyan;
		// TransformDirection does not apply scale, so x is multiplied by localScale.x by hand.
		// With scale.x 10, centre 0 and width 0.45, the edge posts sit 4.5 units to either side.
		Gizmos.DrawCube(transform.position+transform.TransformDirection(new Vector3(transform.localScale.x*driveThroughCenter,0,0)),new Vector3(0.04f,transform.localScale.y,0.04f));
		Gizmos.color=Color.yellow;
		Gizmos.DrawCube(transform.position+transform.TransformDirection(new Vector3(driveThroughCenter*transform.localScale.x-driveThroughWidth*transform.localScale.x,0,0)),new Vector3(0.04f,transform.localScale.y,0.04f));
		Gizmos.DrawCube(transform.position+transform.TransformDirection(new Vector3(driveThroughCenter*transform.localScale.x+driveThroughWidth*transform.localScale.x,0,0)),new Vector3(0.04f,transform.localScale.y,0.04f));
		
		//visualize to other waypoints:
		Gizmos.color=Color.green;
		// The green link is drawn 0.5 below the pivot and the red checkpoint link 0.5 above it, so
		// the two do not overlap.
		Gizmos.DrawLine(transform.position-new Vector3(0,0.5f,0),nextWaypoint.transform.position-new Vector3(0,0.5f,0));
		Gizmos.DrawSphere(transform.position-new Vector3(0,0.5f,0),0.3f);
		if(null != nextCheckpoint)
		{
			Gizmos.color=Color.red;
			Gizmos.DrawLine(transform.position+new Vector3(0,0.5f,0),nextCheckpoint.transform.position+new Vector3(0,0.5f,0));
			Gizmos.DrawSphere(transform.position+new Vector3(0,0.5f,0),0.3f);
		}
	}
	
	public virtual string GetData()
	{
		CreateData();
		return exportData;
	}
	
	/// <summary>
	/// Clearing the name buffers stops link names from an earlier load from carrying over.
	/// </summary>
	public virtual void SetData(string data)
	{
		tmpNextWaypoint=string.Empty;
		tmpNextCheckpoint=string.Empty;
		exportData=data;
	}
	
	public virtual void ProcessData()
	{
		// "#"[0] is the char '#'. Each segment is matched by its key prefix, and the Substring
		// start equals that prefix's length.
		string[] split_values=exportData.Split("#"[0]);
		bool endWaypoint=false;
		
		string tmpStr=string.Empty;
		foreach (string s in split_values)
		{
			if(s.StartsWith("name:"))
				this.name=(s.Substring(5,s.Length-5));
			else if(s.StartsWith("startWaypoint:"))
			{
				startWaypoint=false;
				tmpStr=(s.Substring(14,s.Length-14));
				// The value must match "True" exactly, as written by bool.ToString in CreateData.
				// Any other text leaves the flag false.
				if("True"==tmpStr)startWaypoint=true;
			}
			else if(s.StartsWith("endWaypoint:"))
			{
				endWaypoint=false;
				tmpStr=(s.Substring(12,s.Length-12));
				if("True"==tmpStr)endWaypoint=true;
			}
			else if(s.StartsWith("nextWaypoint:"))
				tmpNextWaypoint=(s.Substring(13,s.Length-13));
			else if(s.StartsWith("nextCheckpoint:"))
				tmpNextCheckpoint=(s.Substring(15,s.Length-15));
			else if(s.StartsWith("speedLimit:"))
			{
				tmpStr=(s.Substring(11,s.Length-11));
				// Commas are turned into dots and parsed with the invariant culture, so values
				// saved under comma-decimal locales still load.
				speedLimit=float.Parse(tmpStr.Replace(",","."),System.Globalization.CultureInfo.InvariantCulture);
			}
			else if(s.StartsWith("isCheckpoint:"))
			{
				isCheckpoint=false;
				tmpStr=(s.Substring(13,s.Length-13));
				if("True"==tmpStr)
				{
					isCheckpoint=true;
					// Needs at least two entries in materials and a renderer on this object.
					renderer.material=materials[1];
				}
			}
			else if(s.StartsWith("distanceToNext:"))
			{
				tmpStr=(s.Substring(15,s.Length-15));
				distanceToNext=float.Parse(tmpStr.Replace(",","."),System.Globalization.CultureInfo.InvariantCulture);
			}
			else if(s.StartsWith("waypointNumber:"))
			{
				tmpStr=(s.Substring(15,s.Length-15));
				waypointNumber=int.Parse(tmpStr);
			}
			else if(s.StartsWith("driveThroughWidth:"))
			{
				tmpStr=(s.Substring(18,s.Length-18));
				driveThroughWidth=float.Parse(tmpStr.Replace(",","."),System.Globalization.CultureInfo.InvariantCulture);
			}
			else if(s.StartsWith("driveThroughCenter:"))
			{
				tmpStr=(s.Substring(19,s.Length-19));
				driveThroughCenter=float.Parse(tmpStr.Replace(",","."),System.Globalization.CultureInfo.InvariantCulture);
			}
		}
	}
	
	public virtual void CreateData()
	{
		string endStr="#";
		exportData=("name:"+this.name)+endStr;
		exportData=exportData+("startWaypoint:"+startWaypoint)+endStr;
		exportData=exportData+"nextWaypoint:";
		if(nextWaypoint)exportData=exportData+nextWaypoint.name;
		exportData=exportData+endStr;
		exportData=exportData+"nextCheckpoint:";
		if(nextCheckpoint)exportData=exportData+nextCheckpoint.name;
		exportData=exportData+endStr;
		// Number segments have commas turned into dots so the output does not depend on the
		// locale.
		exportData=exportData+("speedLimit:"+speedLimit+endStr).Replace(",",".");
		exportData=exportData+("isCheckpoint:"+isCheckpoint+endStr);
		exportData=exportData+("distanceToNext:"+distanceToNext+endStr).Replace(",",".");
		exportData=exportData+("waypointNumber:"+waypointNumber+endStr);
		exportData=exportData+("driveThroughWidth:"+driveThroughWidth+endStr).Replace(",",".");
		// The last field has no trailing '#', so Split yields no empty final segment.
		exportData=exportData+("driveThroughCenter:"+driveThroughCenter).Replace(",",".");
	}
	
	public virtual void Main()
	{
	}
}
