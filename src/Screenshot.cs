/*
 * Saves a game screenshot under the next free numbered file name. Web player builds do nothing.
 */
using System;
using System.IO;
using UnityEngine;
using UnityScript.Lang;
[Serializable]
public class Screenshot : MonoBehaviour
{
	public Screenshot()
	{
	}
	[NonSerialized]
    public static string fileName = "4x4 Offroad Screenshot ";
	[NonSerialized]
    public static int startNumber = 1;
	public static void TakeScreenshot()
	{
		if(Application.platform == UnityEngine.RuntimePlatform.WindowsWebPlayer || Application.platform == UnityEngine.RuntimePlatform.OSXWebPlayer)
		{
			return;
		}
		int n = startNumber;
		string numberText = string.Empty + n;
		// Counts up from startNumber past names already in use. With startNumber 1 and files 1 and
		// 2 present, it writes file 3 and sets startNumber to 4.
		while(System.IO.File.Exists(fileName + numberText + ".png"))
		{
			numberText = string.Empty + ++n;
		}
		startNumber = n + 1;
		Application.CaptureScreenshot(fileName + numberText + ".png");
	}

	public virtual void Main()
	{
	}
}
