/*
 * Collects the AudioSource components on this GameObject into an array that other scripts play or
 * stop by index, and keeps a master volume from 0 to 100. The volume is saved under the
 * PlayerPrefs key "VOLUME" and applied to AudioListener.volume as a fraction. Other scripts reach
 * the scene's single instance through GetInstance.
 */
using System;
using UnityEngine;
using Boo.Lang;
using UnityScript.Lang;
using System.Collections;

[Serializable]
public class SoundManager : MonoBehaviour 
{
	
	private static SoundManager instance = null;
	
	public int soundVolume = 100;
	public AudioSource[] sounds;

	public virtual IEnumerator Start () {

		// Array order follows GetComponents, so the indices given to PlaySound and StopSound
		// depend on component order.
		this.sounds = ((AudioSource[])new UnityScript.Lang.Array(GetComponents(typeof(AudioSource))).ToBuiltin(typeof(AudioSource)));
		// Waits one frame before reading the saved volume.
		yield return null;
		this.soundVolume = PlayerPrefs.GetInt("VOLUME", 100);
		AudioListener.volume = this.soundVolume * 0.01f;

	}

	public virtual int GetSoundVolume () {

		return this.soundVolume;

	}

	public virtual void SetSoundVolumeFloat ( float val  ){

		// The scaled value is cast, so fractions truncate: 0.555 becomes 55.
		this.SetSoundVolume((int)( val * 100 ));

	}

	public virtual void SetSoundVolume ( int val  ){

		int previousVolume = this.soundVolume;
		this.soundVolume = val;

		// Only a changed value is saved and applied.
		if ( previousVolume != this.soundVolume ){

			PlayerPrefs.SetInt("VOLUME", this.soundVolume);
			PlayerPrefs.Save();
			AudioListener.volume = this.soundVolume * 0.01f;

		}
	}

	public virtual void PlaySound ( int index  ){

		this.sounds[index].Play();

	}
	public virtual IEnumerator PlayDelayedSound ( int index , float delay  ){
		yield return new WaitForSeconds(delay);
		this.sounds[index].Play();

	}

	public virtual void StopSound ( int index  ){

		this.sounds[index].Stop();

	}

	public static SoundManager GetInstance (){

		if ( null == instance ){

			instance = (SoundManager)UnityEngine.Object.FindObjectOfType(typeof(SoundManager));
			if ( null == instance ){

				Debug.Log("Could not locate a SoundManager object. You have to have exactly one instance in the scene.");
			}
		}
		return instance;
	}
	public virtual void OnApplicationQuit () {

		instance = null;
	}
}
