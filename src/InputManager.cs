/*
 * Turns device input into two per-frame vectors for the car: steering.x from accelerometer tilt
 * and acceleration.y from touches on two screen pedals. Start loads the saved steering sensitivity
 * and sizes the pedals from the screen width. Update rebuilds both vectors every frame and leaves
 * them at rest unless GameManager reports the race as started. The input method can be cycled,
 * saved to PlayerPrefs and named for display. HUDControlsManager fades the on-screen controls.
 */
using UnityEngine;

[System.Serializable]
public class InputManager : MonoBehaviour {
	
	[System.NonSerialized]
	private static InputManager instance;

	public Rect gasPedalRect;
	public Rect brakeReversePedalRect;
	
	public InputMethod inputMethod;
	public int orientationSteeringInverter;
	
	public Vector2 steering;
	public Vector2 acceleration;
	private float defaultSteering;
	
	private float highlightSteering;
	public float steeringSensitivity;
	public float steerPower;
	public float steeringPowerMax;
	public float nextResetTime;
	
	public int zeroOffset;
	public float percentage;
	
	public SmoothFollow smoothFollow;
	public Vector3 acc;

	public InputManager() {
		this.inputMethod = InputMethod.ACCELEROMETER;
		
		this.steeringPowerMax = 0.75f;
		
		this.defaultSteering = 0.2f;
		this.highlightSteering = 0.33f;
				
		this.steeringSensitivity = 1.8f;
		this.orientationSteeringInverter = 1;
	}
	
	public virtual void Start () {
		// The saved preference overrides the 1.8 set in the constructor; 1.4 is used when nothing
		// is saved.
		steeringSensitivity = PlayerPrefs.GetFloat("steeringSensitivity", 1.4f);
		inputMethod = InputMethod.ACCELEROMETER;
		
		int screenWidth = Screen.width;
		// Both pedals are bottom-corner strips sized from the screen width alone, since touch y
		// counts up from the bottom edge. On a 1000 px wide screen each pedal is 350 by 200 px:
		// gas spans x 650 to 1000 and brake/reverse spans x 0 to 350.
		Vector2 size = new Vector2(screenWidth*0.35f, screenWidth*0.2f);
		
		this.gasPedalRect = new Rect(screenWidth-size.x, 0, size.x, size.y);
		this.brakeReversePedalRect = new Rect(0, 0, size.x, size.y);
		
		this.nextResetTime = Time.time;
	}

	public virtual void SetInputMethod (InputMethod method ) {
		inputMethod = method;
	}

	public virtual void Update () {

		orientationSteeringInverter = -1;
		
		acceleration = new Vector2(0, 0);
		// Steering is halved toward zero each frame before the race check, so it eases back to
		// rest (1, 0.5, 0.25) while the race is not running. Its y part decays the same way in
		// every mode.
		steering = Vector2.Lerp(steering, new Vector2(0,0), 0.5f);
		
		if (GameManager.GetInstance().raceStatus != RaceStatus.STARTED)
			return;
		
		if (Application.isEditor) {
			if (Input.GetButton ("Action Camera")) {
				smoothFollow.actionCamButton = true;
			}
			
			if (Input.GetButtonUp ("Action Camera")) {
				smoothFollow.actionCamButton = false;
			}
		}
		
		if (inputMethod == InputMethod.ACCELEROMETER) {
			acc = Input.acceleration;
			// The inverter is forced to -1 each frame. With sensitivity 1.4, a tilt of acc.x 0.5
			// gives -0.7 inside the clamp and 0.7 after inversion; the clamp caps the result at
			// plus or minus 1.9.
			steering.x = orientationSteeringInverter * Mathf.Clamp(-this.steeringSensitivity * acc.x, -1.9f, 1.9f);
		}

		if (Input.touchCount > 0) {
			zeroOffset = 0;
			percentage = 0;
			
			// Each touch is checked in turn, and a later touch on either pedal overwrites an
			// earlier one, so with both pedals held the last touch in the list decides the sign.
			// Ended and Canceled touches are ignored.
			foreach(Touch touch in Input.touches) {
				if(touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)
				{
					if(gasPedalRect.Contains(touch.position)) {
						acceleration.y = 1.0f;
					}
					
					if(brakeReversePedalRect.Contains(touch.position)) {
						acceleration.y = -1.0f;
					}
				}
			}
		}
	}
	
	public virtual void Main () {
	}


	public virtual void SetSteeringGUIAlpha (float value) {
	}
	
	public virtual void  FadeIn () {
		StartCoroutine(HUDControlsManager.GetInstance().FadeIn());
	}
	
	public virtual void  FadeOut () {
		StartCoroutine(HUDControlsManager.GetInstance().FadeOut());
	}
	
	public virtual void ToggleInputMethod() {
		var method = inputMethod;

		if(method == InputMethod.FOUR_BUTTONS) {
			inputMethod = InputMethod.ACCELEROMETER; 
		} else if(method == InputMethod.ACCELEROMETER) {
			inputMethod =  InputMethod.CURSOR_KEYS;
		} else if(method == InputMethod.CURSOR_KEYS) {
			inputMethod =  InputMethod.FLING_STEER_LEFT;
		} else if(method == InputMethod.FLING_STEER_LEFT) {
			inputMethod =  InputMethod.FLING_STEER_RIGHT;
		} else if(method == InputMethod.FLING_STEER_RIGHT) {
			inputMethod =  InputMethod.FOUR_BUTTONS;
		}
		
		// The new method is saved as its enum integer under "inputMethod". If the race is paused,
		// the controls fade in at once.
		int inputMethodInt = (int)inputMethod;
		PlayerPrefs.SetInt("inputMethod", inputMethodInt);
		PlayerPrefs.Save();
		
		if(GameManager.GetInstance().raceStatus == RaceStatus.PAUSED)
			FadeIn();
	}
	
	public virtual string GetInputMethod() {
		var str = string.Empty;
		var method = inputMethod;
		
		if(method == InputMethod.FOUR_BUTTONS) {
			 str = "4 Buttons";
		} else if(method == InputMethod.ACCELEROMETER) {
			str = "Accelerometer";
		} else if(method == InputMethod.CURSOR_KEYS) {
			str = "Cursor Keys";
		} else if(method == InputMethod.FLING_STEER_RIGHT) {
			str = "Fling Steer Right";
		} else if(method == InputMethod.FLING_STEER_LEFT) {
			str = "Fling Steer Left";
		}
		
		// Any value outside the five listed methods gives an empty string.
		return str;
	}
	
	public static InputManager GetInstance () {
		
		if (null == instance) {
			// Attempt to set the instance
			instance = (InputManager)FindObjectOfType(typeof(InputManager));
			
			if (null == instance) {
				Debug.Log("Could not locate a InputManager object. You have to have exactly one instance in the scene.");
			}
		}
		
		return instance;
	}
	
	public virtual void OnApplicationQuit () {
		instance = null;
	}
}
