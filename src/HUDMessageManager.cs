/*
 * Shows one game message at a time. AddMessage sets the text at full alpha and holds it for the
 * given seconds, after which Update lowers alpha at fadeSpeed per second. A new message replaces
 * the old one and restarts the hold.
 */
using UnityEngine;

[System.Serializable]
public class HUDMessageManager : MonoBehaviour {
	[System.NonSerialized]
	static private HUDMessageManager instance = null;
	
	public float fadeSpeed = 1f;
    public float fadeOutTime;
	
	public UILabel gameMessageDisplay;
	
	public virtual void Start () {
		fadeOutTime = Time.time;
		SetAlpha(0);
	}
	
	public virtual void AddMessageQuickDisplay (string msg) {
        AddMessage(msg, 0.9f);
	}

	public virtual void AddMessage(string msg, float displayTime) {
		gameMessageDisplay.text = msg;
		fadeOutTime = Time.time+displayTime; // = tidsluckan
		SetAlpha(1);
	}
	
	public virtual void FadeOut () {
		// Ends the hold now, so fading starts on the next frame in which time has advanced.
		fadeOutTime = Time.time;
	}	
	
	public virtual void Update () {
		if(Time.time > fadeOutTime){
			SetAlpha(gameMessageDisplay.color.a - Time.deltaTime * fadeSpeed);
		}
	}
	
	private void SetAlpha(float value)
	{
		Color color = gameMessageDisplay.color;
		color.a = value;
		gameMessageDisplay.color = color;
	}
	
	public static HUDMessageManager GetInstance()
	{
		if(instance == null)
		{
			instance = (HUDMessageManager)FindObjectOfType(typeof(HUDMessageManager));
	
			if(instance == null)
				Debug.Log("Could not locate a HUDMessageManager object. You have to have exactly one instance in the scene.");
		}
		
		return instance;
	}
	
	public virtual void OnApplicationQuit(){
		instance = null;		
	}
	
	public virtual void Main(){}
}
