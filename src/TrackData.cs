/*
 * Serializable data for tracks grouped into cups. The TrackDatabase component holds the cups and
 * names the free-drive track, so all of this is set in the Unity inspector.
 */
using System;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class Cup
{
	public string name;
	
	public bool unlocked;
	
	public Track[] cupTracks;
	
	public string overviewDisplayText;
	
	public float aiSpeedModifier;
	
	public int minWinRank;
}

[Serializable]
public class Track
{
	public string name;
	
	public string gameCenterName;
	
	public int unlockPrice;
	
	public string trackData;
	
	public bool unlocked;
	
	public bool won;
	
	public float bestLapTime;

	public int unlocksCar;
	public int unlocksTrack;
	public int unlocksCup;
}


[Serializable]
public class TrackDatabase : MonoBehaviour 
{
	public Cup[] cupRaces;
	public string freedriveTrack;
}
