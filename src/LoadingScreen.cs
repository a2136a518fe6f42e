/*
 * Draws a loading image with the percentage of level 2 that has streamed in, and spins its own
 * transform. From OnGUI it loads level 1 on top of the current scene once it is available. It
 * switches to level 2 as soon as that level can be loaded. Start calls StartLoading by name after
 * 0.3 seconds.
 */
using System;
using UnityEngine;
using UnityScript;
[Serializable]
public class LoadingScreen : MonoBehaviour
{
	private bool streaming;
	private float loadPercentage;
	public Texture loadingScreen;
	public GUISkin guiSkin;
	public bool musicSceneLoaded;
	public GUIStyle labelAlign;
	public LoadingScreen()
	{
	}
	public virtual void Update()
	{
		transform.Rotate(new Vector3(1, 0, 1) * Time.deltaTime * 40, UnityEngine.Space.World);
	}

	public virtual void Start()
	{
		Invoke("StartLoading", 0.3f);
	}

	public virtual void StartLoading()
	{
		streaming = true;
	}

	public virtual void OnGUI()
	{
		GUI.skin = guiSkin;
		// OnGUI can run several times a frame, so musicSceneLoaded makes sure the additive load
		// happens only once.
		if(Application.CanStreamedLevelBeLoaded(1) && !musicSceneLoaded)
		{
			UnityEngine.Debug.Log("Loading music scene...");
			Application.LoadLevelAdditive(1);
			musicSceneLoaded = true;
		}
		loadPercentage = Application.GetStreamProgressForLevel(2);
		// Stream progress runs from 0 to 1. A value of 0.456 shows as "Loading 46%" because of the
		// F0 format.
		float percent = loadPercentage * 100;
		GUI.DrawTexture(new Rect(0, 0, 700, 450), loadingScreen);
		labelAlign = new GUIStyle(GUI.skin.GetStyle("label"));
		labelAlign.alignment = UnityEngine.TextAnchor.UpperLeft;
		GUI.Label(new Rect(257, 150, 400, 60), "Loading " + percent.ToString("F0") + "%", labelAlign);
		// LoadLevel replaces the current scene, including this object.
		if(Application.CanStreamedLevelBeLoaded(2))
		{
			Application.LoadLevel(2);
		}
	}

	public virtual void Main()
	{
	}
}
