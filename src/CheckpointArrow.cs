/*
 * Keeps one scene arrow parked at y = -300 until SetPosition places it 2.6 units above a given
 * point with the given rotation; SetPosition needs myTransform, which is cached in Start.
 * GetInstance finds and caches the scene instance, and OnApplicationQuit clears that cache.
 */
using UnityEngine;

[System.Serializable]
public class CheckpointArrow : MonoBehaviour {
	
	
	[System.NonSerialized]
	private static CheckpointArrow instance;
	
	
	private Transform myTransform;
	
	// Use this for initialization
	public virtual void Start () {
		transform.position = new Vector3(0, -300, 0);
		myTransform = transform;
	}
	
	public virtual void SetPosition(Vector3 pos, Quaternion rot) {
		myTransform.position = pos + new Vector3(0, 2.6f, 0);
		myTransform.rotation = rot;
	}
	
	public static CheckpointArrow GetInstance() {
		if (null == instance) {
            instance = (CheckpointArrow) FindObjectOfType(typeof(CheckpointArrow));
			if (null == instance){
				Debug.Log ("Could not locate a CheckpointArrow object. You have to have exactly one instance in the scene.");
			}
		}
        return instance;
	}
	
    public virtual void OnApplicationQuit() {
        instance = null;
    }
}
