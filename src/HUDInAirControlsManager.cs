/*
 * Fades a label in or out at 3 alpha per second. FadeIn and FadeOut only set the direction, and
 * Update moves the label's own alpha each frame while the label is enabled.
 */
using UnityEngine;

[System.Serializable]
public class HUDInAirControlsManager : MonoBehaviour {
	[System.NonSerialized]
	static private HUDInAirControlsManager instance = null;
	
	private float fadeInSpeed = 3;
	private float fadeOutSpeed= 3;
	
	private float destAlpha = 0;
	
	private FadeDirection fadeDirection = FadeDirection.OFF;
	
	private float alpha;
	
	public UILabel label;
        
	public virtual void Awake () {
		label.enabled = false;
		fadeDirection = FadeDirection.OFF;
		SetAlpha(alpha = 0);
		
	}
	
	public virtual void FadeIn () {
		label.enabled = true;
		destAlpha = 1;
		fadeDirection = FadeDirection.IN;
	}
	
	public virtual void FadeOut () {
		destAlpha = 0;
		fadeDirection = FadeDirection.OUT;
	}
	
	/// <summary>
	/// Hides the label at once without a fade; the fade direction is left as it was.
	/// </summary>
	public virtual void TurnOff () {
		label.enabled = false;
		SetAlpha(0);
	}
	
	
	public virtual void Update () {
		if(label.enabled){
			// Alpha is read back from the label, so a fade carries on from wherever the last one
			// stopped.
			alpha = label.color.a;
				
			if(fadeDirection == FadeDirection.IN){			
				alpha += Time.deltaTime * fadeInSpeed;
				
			}else if(fadeDirection == FadeDirection.OUT){
			
				alpha -= Time.deltaTime * fadeOutSpeed;
				// Disabling the label when a fade-out reaches zero stops further Update work until
				// FadeIn enables it again; at speed 3 a full fade takes about a third of a second.
				if(alpha <= 0){
					label.enabled = false;
					fadeDirection = FadeDirection.OFF;
				}
			}
				
			// Clamped so a fade-in stops at 1 and the stored alpha never goes below 0.
			SetAlpha(Mathf.Clamp(alpha, 0, 1));
		}
	}
	
	private void SetAlpha(float value)
	{
		Color color = label.color;
		color.a = value;
		label.color = color;
	}
	
	public static HUDInAirControlsManager GetInstance()
	{
		if(instance == null)
		{
			instance = (HUDInAirControlsManager)FindObjectOfType(typeof(HUDInAirControlsManager));
	
			if(instance == null)
				Debug.Log("Could not locate a HUDInAirControlsManager object. You have to have exactly one instance in the scene.");
		}
		
		return instance;
	}
		
	public virtual void OnApplicationQuit(){
		instance = null;		
	}
	
	public virtual void Main(){}
}
