/*
 * Pops up a crash-cash label that sums awards arriving close together. Each AddCrashCash adds to
 * the running amount and shows it at full alpha for displayTime seconds, after which Update fades
 * it out.
 */
using UnityEngine;

[System.Serializable]
public class HUDCrashCashMessageManager : MonoBehaviour {
	[System.NonSerialized]
	static private HUDCrashCashMessageManager instance = null;
	
	public float fadeSpeed = 1f;
    public float fadeOutTime;
	private float nextClearTime;
	public int cash;
	public float displayTime = 1.3f;
	public int currentAmount;
	
	public UILabel label;
	
	public virtual void Start () {
		currentAmount = 0;	
		fadeOutTime = Time.time;
		SetAlpha(0);
	}
	
	public virtual void FadeOut () {
		// Puts the fade start one second in the past so Update begins fading on its next frame.
		fadeOutTime = Time.time - 1;
	}

	public virtual void AddCrashCash(int amount){
		
		// Awards within 2 s of the previous one are summed: 100 at 10 s and 50 at 11 s show 150,
		// while an award at 13.5 s starts again from zero.
		if(Time.time > nextClearTime){
			//Hantera summering i en städad variabel:
			currentAmount = 0;
		}
		currentAmount += amount;
		label.text = Globals.FormatPrice(currentAmount) + " Crash Cash!";
		nextClearTime = Time.time + 2f;
		fadeOutTime = Time.time + displayTime;
		SetAlpha(1);
		
	}
	
	public virtual void Update () {
		
		if(Time.time > fadeOutTime){
			SetAlpha(label.color.a - Time.deltaTime * fadeSpeed);
			
		}
	}
	
	private void SetAlpha(float value)
	{
		Color color = label.color;
		color.a = value;
		label.color = color;
	}
	
	public static HUDCrashCashMessageManager GetInstance()
	{
		if(instance == null)
		{
			instance = (HUDCrashCashMessageManager)FindObjectOfType(typeof(HUDCrashCashMessageManager));
	
			if(instance == null)
				Debug.Log("Could not locate a HUDCrashCashMessageManager object. You have to have exactly one instance in the scene.");
		}
		
		return instance;
	}
	
	public virtual void OnApplicationQuit(){
		
		instance = null;		
	}
	
	public virtual void Main(){}
}
