/*
 * Slides a showroom mover object between the position this object starts at and a point 10 units
 * along negative X, easing toward destPos every frame. The Fly methods pick a target and speed and
 * restart the ease, while SetOuterPos jumps there at once. GetInstance finds and caches the scene
 * instance.
 */
using UnityEngine;

[System.Serializable]
public class MoveDemoCar : MonoBehaviour {

	[System.NonSerialized]
	private static MoveDemoCar instance;
	
	public Vector3 originalPos;
	public Vector3 currentPos;
	public Vector3 destPos;	// car move to look at showroom or outer buy panel screen
	public Vector3 outerPos;
	
	private float flyTime;
	private float flySpeed = 0.4f;
	
	public GameObject mover;
	
	public GameObject carObject;
	
	public virtual void Start() {
		originalPos = transform.position;
		currentPos = destPos = outerPos = originalPos + new Vector3(-10, 0, 0);
	}
	
	public virtual void Update () {
		// The lerp fraction grows with flyTime, so the approach speeds up: at flySpeed 0.4 the
		// mover lands on destPos once flyTime reaches 2.5 seconds.
		mover.transform.position = Vector3.Lerp(mover.transform.position, destPos, flyTime * flySpeed);
		flyTime += Time.deltaTime;
		
		if (carObject) carObject.transform.localPosition = Vector3.zero; // Hardway to prevent car moving in zero gravity.
	}
	
	public virtual void SetOuterPos() {
		destPos = mover.transform.position = outerPos;
		flyTime = 0;
	}
	
	public virtual void FlyShowPos() {
		flyTime = 0;
		destPos = originalPos;
		flySpeed = 0.4f;
	}
	
	public virtual void FlyOuterPos() {
		flyTime = 0;
		destPos = outerPos;
		flySpeed = 0.6f;
	}
	
	public static MoveDemoCar GetInstance() {
		if (null == instance) {
            instance = (MoveDemoCar) FindObjectOfType(typeof(MoveDemoCar));
			if (null == instance){
				Debug.Log ("Could not locate a MoveDemoCar object. You have to have exactly one instance in the scene.");
			}
		}
        return instance;
	}
	
    public virtual void OnApplicationQuit() {
        instance = null;
    }	
}
