/*
 * Shows a rating from one to five by enabling the first sprites in the array according to a
 * fraction.
 */
using UnityEngine;

[System.Serializable]
public class RatingManager : MonoBehaviour {
	
	public UISlicedSprite[] sprites;
	
	public RatingManager() {
	}
	
	public virtual void SetPercentage (float value) {
		var i=0;
		for(i = 0; i<sprites.Length; i++)
			sprites[i].enabled = false;
		
		// Each band excludes its lower edge: 0.5 lights three sprites, exactly 0.8 lights four,
		// and 0 or less still lights one. Sprites past index 4 stay off from the loop above.
		if(value > 0.8f) {
			sprites[0].enabled = sprites[1].enabled = sprites[2].enabled = sprites[3].enabled = sprites[4].enabled = true;
		} else if(value > 0.6f) {
			sprites[0].enabled = sprites[1].enabled = sprites[2].enabled = sprites[3].enabled = true;
			sprites[4].enabled = false;
		} else if(value > 0.4f) {
			sprites[0].enabled = sprites[1].enabled = sprites[2].enabled = true;
			sprites[3].enabled = sprites[4].enabled = false;
		} else if(value > 0.2f) {
			sprites[0].enabled = sprites[1].enabled = true;
			sprites[2].enabled = sprites[3].enabled = sprites[4].enabled = false;
		} else {
			sprites[0].enabled = true;
			sprites[1].enabled = sprites[2].enabled = sprites[3].enabled = sprites[4].enabled = false;
		}
	}
	
	public virtual void Main () {
	}
	
		
}
