/*
 * Plays background music from the downloadedClips array, picking tracks at random without repeats
 * until every loaded one has played. The object survives scene loads and restores its volume from
 * PlayerPrefs in Start. The StartDownload coroutine can fill slots 1 to 3 from a downloaded asset
 * bundle. Update starts a new track whenever playback is allowed and the source has been silent
 * for 0.4 s. Play, Stop, PlayIntro and PlayRandomSong control playback through the playbackAllowed
 * flag.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
[RequireComponent (typeof(AudioSource))]
public class MusicManager : MonoBehaviour  {

	[System.NonSerialized]
	private static MusicManager instance;
	
	private string pathPrefix;
	
	public AudioClip[] downloadedClips;
	
	private UnityScript.Lang.Array playedSongs;
	
	private bool debugMode;
	
	public bool allTracksDownloaded;
	
	public bool EnabledTrackDownloading;
	
	public WWW download;
	public string url;
	
	public AssetBundle assetBundle;
	
	public GUIText debugGui;
	
	public bool playbackAllowed;
	
	public int musicVolume;
	
	public float nextMusicStartTime;
	
	public MusicManager() {
		pathPrefix = "http://www.games-host.example/games/4x4Offroad/";
		playedSongs = new UnityScript.Lang.Array();
		url = "4x4OffroadMusic.unity3d";
		playbackAllowed = true;
		musicVolume = 100;
	}
	
	public virtual void  Awake () {
		DontDestroyOnLoad (transform.gameObject);
	}

	public virtual IEnumerator StartDownload (){
		Debug.Log("MusicManager Start Download start.");
		
		// Nothing is fetched unless EnabledTrackDownloading is set; otherwise downloadedClips
		// stays as assigned.
		if (this.EnabledTrackDownloading) {
			// A WWW is built from the prefix only when url does not start with a scheme. The
			// platform branches below can then replace it.
			if (url.IndexOf("file://") != 0 && url.IndexOf("http://") != 0) 
				download = new WWW (pathPrefix + url);

			if (Application.platform == RuntimePlatform.OSXWebPlayer || Application.platform == RuntimePlatform.WindowsWebPlayer)	{
				pathPrefix = Application.dataPath + "/"; 
				download = new WWW(pathPrefix + url);
			} else if(Application.platform == RuntimePlatform.OSXEditor) {
				download = new WWW("file://" + Application.dataPath + "/../" + url);
			}
			 		
			// When url starts with a scheme, on platforms that match no branch, download stays
			// null when this yield is reached.
			yield return download;
			
			var resources = new string[]{"fields_of_metal_full", "meat_burglar_full", "stinkbug_full"};
			
			assetBundle = download.assetBundle;
			
			// Lade alle Assets aus download via download.assetBundle
			if(assetBundle != null) {
				// Clips load one at a time and land in slots 1 to 3, with the coroutine yielding
				// each frame until a request finishes. Slot 0 is left for the intro clip that
				// PlayIntro plays.
				for(var i=0; i<resources.Length; i++) {			
					var req = assetBundle.LoadAsync(resources[i], typeof(AudioClip));
					
					while (!req.isDone) {
						yield return null;
					}
					
					downloadedClips[i+1] = (AudioClip)req.asset;
				}
			} else {
				Debug.Log ("Couldnt load resource " + download.url);
			}
		}
		
		Debug.Log("MusicManager Start Download finished.");
 	}

	public virtual void Start () {
		
		Application.backgroundLoadingPriority = ThreadPriority.Low;
		
		musicVolume = PlayerPrefs.GetInt("MUSIC_VOLUME", 100);
		
		// Volume is kept as an integer percentage and scaled to the AudioSource's 0 to 1 range, so
		// 75 becomes 0.75.
		audio.volume = musicVolume/100f;
		allTracksDownloaded = false;
	}
	
	public virtual int GetMusicVolume () {
		return musicVolume;
	}

	public virtual void SetMusicVolumeFloat (float val) {
		// The cast truncates, so 0.755 becomes 75.
		SetMusicVolume((int)(100.0f * val));
	}
	
	public virtual void SetMusicVolume (int val) {
		var oldValue = musicVolume;
		musicVolume = val;
		// PlayerPrefs is written only when the value changes, so repeated calls with the same
		// volume skip the save.
		if(oldValue != musicVolume) {
			PlayerPrefs.SetInt("MUSIC_VOLUME", musicVolume);
			PlayerPrefs.Save();
			
			audio.volume = musicVolume/100f;
		}
	}
	
	public virtual AudioClip PickRandomSong () {
		var freeTracks = new UnityScript.Lang.Array();
		
		for(int i=0; i<downloadedClips.Length; i++) {
			if(downloadedClips[i] != null) {
				freeTracks.Add(i);
			}
		}
		
		if(freeTracks.length == 0) {
			return null;
		}
		
		// Once every loaded track is in the history, the history is cleared and a new round
		// starts. With four loaded clips, after 2 and 0 have played only 1 and 3 remain to pick
		// from, and after all four have played the round restarts.
		if(freeTracks.length == playedSongs.length) {
			playedSongs.Clear();
		}
		
		for(int i=0;i<playedSongs.length;i++){
			freeTracks.Remove(playedSongs[i]);
		}
		
		if(freeTracks.length == 0) {
			return null;
		}
		
		// The integer Random.Range excludes its upper bound, so any index of freeTracks can be
		// drawn.
		var trackId = (int)freeTracks[Random.Range(0, freeTracks.length)];
		playedSongs.Add(trackId);
		var track = downloadedClips[trackId];
		
		return track;
	}

	public virtual void Update () {
		if (Input.GetButtonDown ("Next Music Track")) {
			StartCoroutine(PlayRandomSong());
		} else {
			
			if(playbackAllowed) {
				if (!audio.isPlaying) {
					if(Time.time > nextMusicStartTime) {
						var track = PickRandomSong();
						audio.clip = track;
						
						if(debugMode)
							Debug.Log("Playing now song " + track.name + " with length " + track.length);
						
						audio.Play();
					}
				} else {
					// While a clip plays, the start time keeps moving 0.4 s ahead, so the next
					// track starts at least 0.4 s after the current one ends.
					nextMusicStartTime = Time.time+0.4f;
				}
			}
		}
	}

	public virtual void Play () {
		playbackAllowed = true;
	}
	
	public virtual void PlayIntro () {
		audio.clip = downloadedClips[0];
		audio.Play();
		playbackAllowed = true;
	}
	
	public virtual void Stop () {
		// This only blocks new tracks from starting; a clip that is already playing runs to its
		// end.
		playbackAllowed = false;
	}
	
	public virtual IEnumerator PlayRandomSong () {
		// Clearing the flag during the 0.3 s wait keeps Update from starting a track on the
		// stopped source. Once the flag is set again, Update picks a fresh random song.
		playbackAllowed = false;
		
		audio.Stop();
		yield return new WaitForSeconds(0.3f);
		
		playbackAllowed = true;
	}
	
	public static MusicManager GetInstance () {
		
		if (null == instance) {
			// Attempt to set the instance
			instance = (MusicManager)FindObjectOfType (typeof (MusicManager));
			
			if (null == instance) {
				Debug.Log("Could not locate a MusicManager object. You have to have exactly one instance in the scene.");
			}
		}
		
		return instance;
	}
	
	public virtual void OnApplicationQuit () {
		instance = null;
	}
	
	public virtual void Main () {
	}
}
