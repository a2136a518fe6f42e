/*
 * Shows the player's race position as text while FadeIn has enabled it, and stops updating after
 * FadeOut. The text refreshes at most every 0.6 seconds. Positions come from GameManager only in
 * cup mode; in any other mode the label is empty.
 */
using UnityEngine;

[System.Serializable]
public class HUDRankingManager : MonoBehaviour {
	
	[System.NonSerialized]
	private static HUDRankingManager instance;

	public float fadeSpeed;
	private bool updateDisplay;
	private string rankText;
	private float nextUpdate;
	private float nextUpdateInterval;

	public UILabel label;
	
	public HUDRankingManager() {
		this.fadeSpeed = 1.0f;
		rankText = string.Empty;
		nextUpdateInterval = 0.6f;
	}

	public virtual void Start () {
		updateDisplay = false;
	}

	public virtual void  FadeIn () {
		label.text = string.Empty;
		updateDisplay = true;
		// The first refresh waits one interval, so the label stays blank for 0.6 s after FadeIn
		// clears it.
		nextUpdate = Time.time + nextUpdateInterval;
	}
	
	public virtual void  FadeOut () {
		nextUpdate = Time.time + nextUpdateInterval;
		updateDisplay = false;
	}
	
	public virtual void  Update () {
		if (!updateDisplay)
			return;
		
		if(Time.time > nextUpdate)
		{
			if(GameManager.GetInstance().raceMode == RaceMode.CUP)
			{
				// Ranks 1 to 3 get their own suffix and every other rank gets "th", so 4 becomes
				// "4th" and 12 becomes "12th".
				int rank = GameManager.GetInstance().playerCarScript.ranking;
				if(rank == 1)
					rankText = "1st";
				else if(rank == 2)
					rankText = "2nd";
				else if(rank == 3)
					rankText = "3rd";
				else
					rankText = GameManager.GetInstance().playerCarScript.ranking + "th";
			}
			else
				rankText = string.Empty;
					
			label.text = rankText;
			
			// The next refresh is timed from the current time, not from the previous deadline, so
			// refreshes stay at least 0.6 s apart even after a long frame.
			nextUpdate = Time.time + nextUpdateInterval;
		}
	}
	
	public static HUDRankingManager GetInstance () {
		
		if (null == instance) {
			// Attempt to set the instance
			instance = (HUDRankingManager)FindObjectOfType(typeof(HUDRankingManager));
			
			if (null == instance) {
				Debug.Log("Could not locate a HUDRankingManager object. You have to have exactly one instance in the scene.");
			}
		}
		
		return instance;
	}
	
	public virtual void OnApplicationQuit () {
		instance = null;
	}
	
	public virtual void Main () {
	}
		
}
