/*
 * Tallies race earnings for the HUD and shows them. The Add methods raise the running cash total
 * along with per-category sums and counts. Between FadeIn and FadeOut, Update writes the formatted
 * total to the Gui at most every half second. Rank cash is kept apart from cash and is only joined
 * in GetTotalCash.
 */
using UnityEngine;

[System.Serializable]
public class HUDCashManager : MonoBehaviour {
	[System.NonSerialized]
	static private HUDCashManager instance = null;
	public float fadeSpeed = 1f;
	private bool updateDisplay = false;
	private string message = string.Empty;   
	private float nextUpdate;
	/// <summary>
	/// Seconds between HUD refreshes, so the shown total can lag a new award by up to this long.
	/// </summary>
	private float nextUpdateInterval = 0.5f;
	
	private int cash = 0;
	private int crashCash = 0;
	private int crashes = 0;
	private int bestLapCash = 0;
	private int bestLaps = 0;
	private int airtimeCash = 0;
	private int rankCash = 0;
	private float airtime = 0;
	
	private float nextClearTime;
	
	public Gui gui;
	
	private string result = string.Empty;
	private int counter;
	public bool test;
	
	public virtual void Dump()
	{
		Debug.Log("HUDCashManager: cash: " + cash);
		Debug.Log("HUDCashManager: crashCash: " + crashCash);
		Debug.Log("HUDCashManager: bestLapCash: " + bestLapCash);
		Debug.Log("HUDCashManager: airtimeCash: " + airtimeCash);
		Debug.Log("HUDCashManager: rankCash: " + rankCash);
		Debug.Log("HUDCashManager: crashes: " + crashes);
		Debug.Log("HUDCashManager: bestLaps: " + bestLaps);
		Debug.Log("HUDCashManager: total cash: " + GetTotalCash());
	}
	
	public virtual void Start () {
		updateDisplay = false;	
	}
	
	/// <summary>
	/// Clears the last race's tallies, shows zero at once and sets nextUpdate to now, so the first
	/// Update after fading in shows the new race's tally.
	/// </summary>
	public virtual void FadeIn () {
		cash = crashCash = crashes = bestLapCash = bestLaps = airtimeCash = rankCash = 0;
		airtime = 0;
		SetCash(Globals.FormatPrice(0));
		nextUpdate = Time.time;
		updateDisplay = true;
	}
	
	public virtual void FadeOut () {
		updateDisplay = false;
	}
	
	public virtual void SetCash(string text)
	{
		// gui must be assigned before FadeIn, which calls this at once.
		gui.SetInGameCash(text);
	}

	public virtual void Update () {
		if(updateDisplay){
			// Throttle: a refresh at 10.0 s sets nextUpdate to 10.5, so an award made at 10.2 s
			// appears on the first frame after 10.5 s.
			if (Time.time > nextUpdate)
			{
				message = Globals.FormatPrice(cash);
				SetCash(message);
				nextUpdate = Time.time + nextUpdateInterval;
			}
		}
	}	
	
	public virtual void AddCash(int amount){
		cash +=amount;
	}
	
	public virtual void AddCrashCash(int amount){
		crashes +=1;
		cash +=amount;
		crashCash +=amount;
	}
	
	/// <summary>
	/// Replaces rather than adds, and leaves cash untouched; the amount reaches the total only
	/// through GetTotalCash.
	/// </summary>
	public virtual void SetRankCash(int amount){
		rankCash = amount;
	}
	
	public virtual void AddBestLapCash(int amount){
		bestLaps +=1;
		cash +=amount;
		bestLapCash +=amount;
	}
	
	public virtual void AddAirtimeCash(int amount){
		cash +=amount;
		airtimeCash +=amount;
		
	}
	
	/// <summary>
	/// The cash argument here is a rate, not the field. airtimeCash becomes seconds times that
	/// rate, truncated toward zero, so 2.5 s at 100 gives 250. Unlike AddAirtimeCash, it overwrites
	/// the sum and leaves the cash field unchanged.
	/// </summary>
	public virtual void SetAirtime(float amount, float cash){
		airtime = amount;
		airtimeCash = (int)(airtime * cash);
	}
	
	public virtual void CalculateAirtime(float amount, float cash){
		airtimeCash = (int)(airtime * cash);
	}
	
	public virtual void AddAirtime(float amount){
		airtime += amount;
		
	}
	
	public virtual int GetCash(){
		return(cash);
		}
		
	public virtual int GetCrashCash(){
		return(crashCash);
		}
		
	public virtual int GetBestLapCash(){
			return(bestLapCash);
		}
		
	public virtual int GetAirtimeCash(){
			return(airtimeCash);
		}
	public virtual int GetCrashes(){
			return(crashes);
		}
		
	public virtual int GetBestLaps(){
			return(bestLaps);
		}
	
	public virtual int GetRankCash(){
		return(rankCash);
	}
	
	/// <summary>
	/// Cash already includes the crash, best-lap and airtime awards given through the Add methods,
	/// so only rankCash is added here.
	/// </summary>
	public virtual int GetTotalCash(){
		return(rankCash + cash);
	}
	
	public virtual string GetAirtime(){
		return airtime.ToString("f2");
	}
	
	/// <summary>
	/// Finds the scene object on the first call and caches it. If there is none, it logs and
	/// returns null, and the next call searches again.
	/// </summary>
	public static HUDCashManager GetInstance()
	{
		if(instance == null)
		{
			instance = (HUDCashManager)FindObjectOfType(typeof(HUDCashManager));
	
			if(instance == null)
				Debug.Log("Could not locate a HUDCashManager object. You have to have exactly one instance in the scene.");
		}
		
		return instance;
	}
	
	public virtual void OnApplicationQuit(){
		instance = null;	
	}
	
	public virtual void Main(){}
}
