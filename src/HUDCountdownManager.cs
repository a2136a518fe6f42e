/*
 * Drives the pre-race countdown graphics. Each Countdown call records its step and shows that
 * step's sprite at full alpha, and Update then fades only that sprite. Step 0 shows the go sprite
 * and hides every sprite 1.9 s later, which only happens if Countdown is started as a coroutine.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class HUDCountdownManager : MonoBehaviour {
	[System.NonSerialized]
	static private HUDCountdownManager instance = null;
	public float fadeSpeed = 1f;

	
	public UISlicedSprite sprite3;
	public UISlicedSprite sprite2;
	public UISlicedSprite sprite1;
	public UISlicedSprite spriteGo;
	public int myStep;
	
	public virtual void Start () {
		sprite3.enabled = sprite2.enabled = sprite1.enabled = spriteGo.enabled = false;
	}
	
	public virtual IEnumerator Countdown (int step) {
		myStep = step;
		// All four sprites are hidden first, so only the current step's sprite is visible; a step
		// outside 0 to 3 leaves them all hidden.
		sprite3.enabled = sprite2.enabled = sprite1.enabled = spriteGo.enabled = false;
		switch(step){
		case 3:
			sprite3.enabled = true;
			SetAlpha(sprite3, 1);
			break;
		case 2:		
			sprite2.enabled = true;
			SetAlpha(sprite2, 1);
			break;
		case 1:
		sprite1.enabled = true;
			SetAlpha(sprite1, 1);
			break;
		case 0:
			spriteGo.enabled = true;
			SetAlpha(spriteGo, 1);
			yield return new WaitForSeconds(1.9f);
			sprite3.enabled = sprite2.enabled = sprite1.enabled = spriteGo.enabled = false;
			break;
		}
		
		
	}
	
	public virtual void Update () {
		switch(myStep){
		case 3:
			
			// Fades at fadeSpeed per second, so at speed 1 a sprite is gone one second after its
			// step; fading stops once alpha is zero or below.
			if(sprite3.color.a > 0){
				SetAlpha(sprite3, sprite3.color.a - Time.deltaTime * fadeSpeed);
			}
			break;
		case 2:		
			
			if(sprite2.color.a > 0){
				SetAlpha(sprite2, sprite2.color.a - Time.deltaTime * fadeSpeed);
			}			
			break;
		case 1:
			
			if(sprite1.color.a > 0){
				SetAlpha(sprite1, sprite1.color.a - Time.deltaTime * fadeSpeed);
			}
			break;
		case 0:
			
			if(spriteGo.color.a > 0){
				SetAlpha(spriteGo, spriteGo.color.a - Time.deltaTime * fadeSpeed);
			}
			break;
		}
		
		
	}
	
	private static void SetAlpha(UISlicedSprite sprite, float value)
	{
		Color color = sprite.color;
		color.a = value;
		sprite.color = color;
	}
	
	public static HUDCountdownManager GetInstance()
	{
		if(instance == null)
		{
			instance = (HUDCountdownManager)FindObjectOfType(typeof(HUDCountdownManager));
	
			if(instance == null)
				Debug.Log("Could not locate a HUDCountdownManager object. You have to have exactly one instance in the scene.");
		}
		
		return instance;
	}
	
	public virtual void OnApplicationQuit(){
		instance = null;		
	}
	
	public virtual void Main(){}
}
