/*
 * Shows a semi-transparent control overlay with a coroutine fade. Once fully faded in, a left
 * click inside a fixed rectangle near the top of the screen asks for the pause menu. FadeIn and
 * FadeOut must be run as coroutines, and clicks stay disabled while either runs.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class HUDControlsManager : MonoBehaviour {
	[System.NonSerialized]
	static private HUDControlsManager instance = null;
	public float fadeSpeed = 1f;

	private float destAlpha = 0.5f;
	
	public bool isEnabledForClicking;
	public Rect clickRect;
	public Vector2 borderPixel = new Vector2(100,70);
	
	private Vector2 tempMousePos;
	private int tempScreenHeight;
	
	public virtual void Start () {
		guiTexture.enabled = false;
		// With the default border, the rectangle is centred on x 512 and spans x 412 to 612, 70
		// tall from y 50.
		clickRect = new Rect(512 - borderPixel.x, 50, borderPixel.x * 2, borderPixel.y);
		tempScreenHeight = 767;
	}
	
	public virtual void Update () {
		if(isEnabledForClicking == true){
			if(Input.GetButtonDown("Fire1")){
                tempMousePos = Input.mousePosition;
                // Input.mousePosition counts y upward from the bottom, while the rect is measured
                // from the top, so y is flipped: mouse y 717 becomes 50, the rect's top edge.
                tempMousePos.y = tempScreenHeight - tempMousePos.y;
				
				if (clickRect.Contains(tempMousePos) == true){
					Gui.GetInstance().GamePauseMenu();
				}
			}
		}
	}
		
	public virtual IEnumerator FadeIn () {
		isEnabledForClicking = false;
		yield return new WaitForSeconds(0.5f);
		guiTexture.enabled = true;
		SetAlpha(0);
		// Alpha climbs at fadeSpeed per second up to destAlpha; at speed 1 the 0.5 target takes
		// about half a second, and the final value is then set exactly.
		while (guiTexture.color.a < destAlpha){
			SetAlpha(guiTexture.color.a + Time.deltaTime * fadeSpeed);
			yield return null;
		}
		SetAlpha(destAlpha);
		isEnabledForClicking = true;
	}
	
	public virtual IEnumerator FadeOut () {
		isEnabledForClicking = false;
		SetAlpha(destAlpha);
		while (guiTexture.color.a > 0){
			SetAlpha(guiTexture.color.a - Time.deltaTime * fadeSpeed);
			yield return null;
		}
		SetAlpha(0);
		guiTexture.enabled = false;
	}
	
	private void SetAlpha(float value)
	{
		Color color = guiTexture.color;
		color.a = value;
		guiTexture.color = color;
	}
	
	public static HUDControlsManager GetInstance()
	{
		if(instance == null)
		{
			instance = (HUDControlsManager)FindObjectOfType(typeof(HUDControlsManager));
	
			if(instance == null)
				Debug.Log("Could not locate a HUDControlsManager object. You have to have exactly one instance in the scene.");
		}
		
		return instance;
	}
	
	public virtual void OnApplicationQuit(){
		guiTexture.enabled = false;
		instance = null;
		
	}
	
	public virtual void Main(){}
}
