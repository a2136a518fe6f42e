/*
 * Shows the player's current lap time while enabled by FadeIn, refreshing about every 0.03 s from
 * the race status and lap data in GameManager.
 */
using UnityEngine;

[System.Serializable]
public class HUDLaptimeManager : MonoBehaviour {
	[System.NonSerialized]
	static public HUDLaptimeManager instance = null;
	public float fadeSpeed = 1f;
	private bool updateDisplay = false;
	private string displayText = string.Empty;    
	private float nextUpdate;
	private float nextUpdateInterval = 0.03f;
        
    
    public UILabel label;
    
	public virtual void Start () {
		updateDisplay = false;	
	}
	
	public virtual void FadeIn () {
		label.text = string.Empty;
		updateDisplay = true;
	}
	
	public virtual void FadeOut () {
		updateDisplay = false;
	}
	
	public virtual void Update () {
		if(updateDisplay){
			if (Time.time > nextUpdate)
			{
				float playerTimer = 0;
				if(GameManager.GetInstance().raceStatus == RaceStatus.STARTED){
					// lapTime holds the time the lap started, so the elapsed time is now minus
					// that value.
					playerTimer = Time.time - GameManager.GetInstance().playerCarScript.lapTime;
				}else if(GameManager.GetInstance().raceStatus == RaceStatus.FINISHED){
					// After the finish, the last recorded lap time is shown instead of a running
					// clock; in any other status the timer stays 0.
					playerTimer = (float)(GameManager.GetInstance().playerCarScript.lapTimes[GameManager.GetInstance().playerCarScript.lapTimes.length-1]);
				}
				label.text = "Lap: "+ GetTimeStringFormatted(playerTimer);
				nextUpdate = Time.time + nextUpdateInterval;
			}
		}
	}	
	
	public virtual string GetTimeStringFormatted(float time){
		// Rounds to two decimals, then turns the separator into a colon whichever one the culture
		// uses: 12.345 gives "12.35", then "12:35".
		string timeText = time.ToString("f2");
		timeText = timeText.Replace(",",":");
		timeText = timeText.Replace(".",":");
		return(timeText);
	}
	
	public static HUDLaptimeManager GetInstance()
	{
		if(instance == null)
		{
			instance = (HUDLaptimeManager)FindObjectOfType(typeof(HUDLaptimeManager));
	
			if(instance == null)
				Debug.Log("Could not locate a HUDLaptimeManager object. You have to have exactly one instance in the scene.");
		}
		
		return instance;
	}
	
	public virtual void OnApplicationQuit(){
		instance = null;		
	}
	
	public virtual void Main(){}
}
