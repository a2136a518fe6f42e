/*
 * Shows "Lap n/total" while enabled by FadeIn, reading the player's lap count from GameManager
 * about every 0.3 s.
 */
using UnityEngine;

[System.Serializable]
public class HUDLapsManager : MonoBehaviour {
	[System.NonSerialized]
	static public HUDLapsManager instance = null;
	public float fadeSpeed = 1f;
	private bool updateDisplay = false;
	private string displayText = string.Empty;   
	private int currentLap;
	private float nextUpdate;
	private float nextUpdateInterval = 0.3f;
        
        
    
    public UILabel label;
    
	public virtual void Start () {
		updateDisplay = false;	
	}
	
	public virtual void FadeIn () {
		updateDisplay = true;
		label.text = string.Empty;
	}
	
	public virtual void FadeOut () {
		// FadeIn does not reset nextUpdate, so a FadeIn within 0.3 s of this call waits until then
		// for its first refresh.
		nextUpdate = Time.time + nextUpdateInterval; // = 0.3 för nu.
		updateDisplay = false;
	}
	
	public virtual void Update () {
		if(updateDisplay){
			if (Time.time > nextUpdate)
			{
				currentLap = GameManager.GetInstance().playerCarScript.lap;
				// The car's lap count is shifted up by one and clamped to 1..lapsToDrive: with 3
				// laps, 0 shows "Lap 1/3" and 3 still shows "Lap 3/3".
				currentLap++;
				currentLap = Mathf.Clamp(currentLap, 1, GameManager.GetInstance().lapsToDrive);
				label.text = "Lap "+currentLap+"/"+GameManager.GetInstance().lapsToDrive;
				nextUpdate = Time.time + nextUpdateInterval;
			}
		}
	}	
	
	public static HUDLapsManager GetInstance()
	{
		if(instance == null)
		{
			instance = (HUDLapsManager)FindObjectOfType(typeof(HUDLapsManager));
	
			if(instance == null)
				Debug.Log("Could not locate a HUDLapsManager object. You have to have exactly one instance in the scene.");
		}
		
		return instance;
	}
	public virtual void OnApplicationQuit(){
		instance = null;		
	}
	
	public virtual void Main(){}
}
