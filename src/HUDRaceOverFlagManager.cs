/*
 * Fades the race-over flag sprite in to 0.35 alpha and back out with coroutines. Its collider is
 * switched on and off together with the sprite, so the collider is active only while the flag is
 * visible.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class HUDRaceOverFlagManager : MonoBehaviour {
	[System.NonSerialized]
	static private HUDRaceOverFlagManager instance = null;
	
	
	
	private float fadeInSpeed = 0.4f;
	private float fadeOutSpeed= 0.4f;
	private float targetAlpha = 0.35f;
	public UISlicedSprite sprite;
	
	public virtual void Start () {
		sprite.enabled = false;
		sprite.gameObject.collider.enabled = false;
	}
	
	public virtual IEnumerator FadeIn () {
		//To allow things to settle..
		yield return new WaitForSeconds(0.5f);
		sprite.enabled = true;
		sprite.gameObject.collider.enabled = true;
		SetAlpha(0);
		// At 0.4 per second, reaching the 0.35 target takes under a second, after the half-second
		// wait.
		while (sprite.color.a < targetAlpha){
			SetAlpha(sprite.color.a + Time.deltaTime * fadeInSpeed);
			yield return null;
		}
		//To insure right gui alpha values
		SetAlpha(targetAlpha);
	}
	
	public virtual IEnumerator FadeOut () {
		
		SetAlpha(targetAlpha);
		while (sprite.color.a > 0){
			SetAlpha(sprite.color.a - Time.deltaTime * fadeOutSpeed);
			yield return null;
		}
		SetAlpha(0);
		sprite.enabled = false;
		// The collider is disabled along with the sprite, so the hidden flag leaves no active
		// collider behind.
		sprite.gameObject.collider.enabled = false;
	}
	
	private void SetAlpha(float value)
	{
		Color color = sprite.color;
		color.a = value;
		sprite.color = color;
	}
	
	public static HUDRaceOverFlagManager GetInstance()
	{
		if(instance == null)
		{
			instance = (HUDRaceOverFlagManager)FindObjectOfType(typeof(HUDRaceOverFlagManager));
	
			if(instance == null)
				Debug.Log("Could not locate a HUDRaceOverFlagManager object. You have to have exactly one instance in the scene.");
		}
		
		return instance;
	}
	
	public virtual void OnApplicationQuit(){
		// Hides the sprite and its collider as well as clearing the cached instance.
		sprite.enabled = false;
		sprite.gameObject.collider.enabled = false;
		instance = null;		
	}
	
	public virtual void Main(){}
}
