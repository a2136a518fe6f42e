/*
 * Shows the end-of-race message as three text labels plus an unlock status label, and fades the
 * three labels in or out together. Start hides all four labels and clears the unlock text. Callers
 * fill the labels through the setters and run FadeIn or FadeOut as coroutines; FadeOut hides all
 * four labels again when it is done. The first GetInstance call finds one instance in the scene
 * and caches it in a static field, which OnApplicationQuit clears.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class HUDRaceOverManager : MonoBehaviour {
	
	[System.NonSerialized]
	private static HUDRaceOverManager instance;

	public float fadeSpeed;
	
	public UILabel frontText1;
	
	public UILabel frontText2;
	
	public UILabel frontText3;
	
	public UILabel unlockStatusText;
	
	public HUDRaceOverManager() {
		fadeSpeed = 1.0f;
	}
	
	public virtual void Start () {
		unlockStatusText.text = string.Empty;
		ToggleRenderer(false);
	}
	
	public virtual IEnumerator  FadeIn () {
		ToggleRenderer(true);
		
		// Only frontText1's alpha ends the loop, and the other two labels change by the same
		// amount each frame, so all three stay in step only if they start at the same alpha. With
		// fadeSpeed 1 and a 0.02 s frame, alpha rises by 0.02 per frame, so a fade from 0 takes
		// about 50 frames.
		while (frontText1.color.a < 1.0f) {
			float newAlpha = frontText1.color.a + (Time.deltaTime*fadeSpeed);
			Color newColor = frontText1.color;
			newColor.a = newAlpha;
			frontText1.color = newColor;
			
			newAlpha = frontText2.color.a + (Time.deltaTime*fadeSpeed);
			newColor = frontText2.color;
			newColor.a = newAlpha;
			frontText2.color = newColor;
			
			newAlpha = frontText3.color.a + (Time.deltaTime*fadeSpeed);
			newColor = frontText3.color;
			newColor.a = newAlpha;
			frontText3.color = newColor;
			
			yield return null;
		}
		
		// The last step can push alpha past 1, so all three alphas are set to exactly 1 here.
		float alpha = 1.0f;
		Color color = frontText3.color;
		color.a = alpha;
		frontText3.color = color;
		
		alpha = 1.0f;
		color = frontText2.color;
		color.a = alpha;
		frontText2.color = color;
		
		alpha = 1.0f;
		color = frontText1.color;
		color.a = alpha;
		frontText1.color = color;
	}
	
	public virtual IEnumerator  FadeOut () {
		while (frontText1.color.a > 0) {
			float newAlpha = frontText1.color.a - (Time.deltaTime*fadeSpeed);
			Color newColor = frontText1.color;
			newColor.a = newAlpha;
			frontText1.color = newColor;
			
			newAlpha = frontText2.color.a - (Time.deltaTime*fadeSpeed);
			newColor = frontText2.color;
			newColor.a = newAlpha;
			frontText2.color = newColor;
			
			newAlpha = frontText3.color.a - (Time.deltaTime*fadeSpeed);
			newColor = frontText3.color;
			newColor.a = newAlpha;
			frontText3.color = newColor;
			
			yield return null;
		}
		
		float alpha = 0;
		Color color = frontText3.color;
		color.a = alpha;
		frontText3.color = color;
		
		alpha = 0;
		color = frontText2.color;
		color.a = alpha;
		frontText2.color = color;
		
		alpha = 0;
		color = frontText1.color;
		color.a = alpha;
		frontText1.color = color;
		
		// The labels are disabled only after their alpha reaches 0, so the whole fade is visible
		// before they disappear.
		ToggleRenderer(false);
	}
	
	public virtual void ToggleRenderer (bool value) {
		frontText1.enabled = value;
		frontText2.enabled = value;
		frontText3.enabled = value;
		unlockStatusText.enabled = value;
	}
	
	public virtual void SetHeadline (string text) {
		frontText1.text = text;
	}
	
	public virtual void SetLeftText (string text) {
		frontText2.text = text;
	}
	
	public virtual void SetRightText (string text) {
		frontText3.text = text;
	}
	
	public virtual void SetUnlockStatus (string text) {
		unlockStatusText.text = text;
	}
	
	public static HUDRaceOverManager GetInstance () {
		
		if (null == instance) {
			// Attempt to set the instance
			instance = (HUDRaceOverManager)FindObjectOfType(typeof(HUDRaceOverManager));
			
			if (null == instance) {
				Debug.Log("Could not locate a HUDRaceOverManager object. You have to have exactly one instance in the scene.");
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
