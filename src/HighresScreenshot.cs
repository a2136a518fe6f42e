/*
 * Pressing K renders this object's camera off screen at resWidth by resHeight, 4096 by 2232 by
 * default. It then reads the pixels back into a texture and saves them as a PNG named with the
 * current time.
 */
using System;
using System.IO;
using UnityEngine;
[Serializable]
public class HighresScreenshot : MonoBehaviour
{
	public HighresScreenshot()
	{
		resWidth = 4096;
		resHeight = 2232;
		nextIntervall = 0.2f;
	}
	public int resWidth;
	public int resHeight;
	private float nextTime;
	private float startTime;
	private float nextIntervall;
	public virtual void Start()
	{
		nextTime = Time.time + nextIntervall;
		startTime = Time.time;
	}

	public virtual void Update()
	{
		if(Input.GetKeyDown("k"))
		{
			DoHighresScreenshot();
		}
	}

	public virtual void DoHighresScreenshot()
	{
		// The third argument asks for a 24-bit depth buffer so the scene renders with depth
		// testing.
		RenderTexture renderTexture = new RenderTexture(resWidth, resHeight, 24);
		camera.targetTexture = renderTexture;
		Texture2D imageOverview = new Texture2D(resWidth, resHeight, UnityEngine.TextureFormat.RGB24, false);
		camera.Render();
		// ReadPixels copies from whichever RenderTexture is active, so that target has to be set
		// first. Clearing it and the camera's targetTexture afterwards sends rendering back to the
		// screen.
		RenderTexture.active = renderTexture;
		imageOverview.ReadPixels(new Rect(0f, 0f, resWidth, resHeight), 0, 0);
		RenderTexture.active = null;
		camera.targetTexture = null;
		UnityEngine.Object.Destroy(renderTexture);
		byte[] bytes = imageOverview.EncodeToPNG();
		UnityEngine.Object.Destroy(imageOverview);
		// The file goes in the folder above the data folder. The name has seconds as its smallest
		// unit, so two shots taken in the same second overwrite each other.
		File.WriteAllBytes(Application.dataPath + "/../highres_screen" + DateTime.Now.ToString("dd-MM-yyyy_HH-mm-ss") + ".png", bytes);
	}

	public virtual void Main()
	{
	}
}
