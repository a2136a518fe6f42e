/*
 * Runs the front-end menus of a Unity racing scene and the switches into and out of races:
 * options, the free-drive lock, car browsing and buying, cup and track selection, pause and
 * race-over. UI buttons call most handlers. They read and change shared state on GameManager
 * (selectedCar, playerCash, carUnlockStatus, raceMode) and on trackDatabase, and persist choices
 * through PlayerPrefs. The demo car is held in currentSelectedCar: screen changes move MoveDemoCar
 * out and destroy that object, and ShowDemoCar spawns a replacement one frame later. Race starts
 * and exits fade menuBackgroundPlane and pass it this GameObject and a method name that finishes
 * the switch, while GetInstance gives other scripts a lazily found Gui.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Array = UnityScript.Lang.Array;

[Serializable]
public class Gui : MonoBehaviour
{
	/// <summary>
	/// Cached object returned by GetInstance; OnApplicationQuit sets it back to null.
	/// </summary>
	[NonSerialized]
	private static Gui instance;
	
	/// <summary>
	/// Current screen: GAME when a race starts, PAUSE while paused, NO_ACTION during race-exit
	/// fades, then CUP_SELECTION or MAIN once the menus return.
	/// </summary>
	private MenuState menuState = MenuState.MAIN;
	
	public TrackDatabase trackDatabase;
	/// <summary>
	/// Demo car spawned by ShowDemoCar and parented under demoCarRotateObject; set to null whenever
	/// it is destroyed, and read by the car-selection and buy handlers for its Car component.
	/// </summary>
	private GameObject currentSelectedCar;
	public GameObject demoCarRotateObject;
	public MenuBackgroundPlane menuBackgroundPlane;
	/// <summary>
	/// Time.time stamps written by ShowDemoCar(true): with the 0.8 s delay, a call at t=10 stores
	/// 10.8 here and 10.65 in playLockedStampSound.
	/// </summary>
	private float showLockedStamp;
	private float playLockedStampSound;
	private float STAMP_DELAY_TIME = 0.8f;
	// Options
	public UISlider volSlider;
	public UISlider musicSlider;
	public UISlider steeringSensitivitySlider;
	public UICheckbox balancingCheckbox;
	public UIPopupList popupList;
	// Car selection menu
	public UILabel carCategoryLabel;
	public UILabel carSelectionCarLabel;
	public UILabel carSelectionCarPrice;
	public UILabel carSelectionPlayerCash;
	public GameObject carSelectionRaceButton;
	public GameObject carSelectionBuyButton;
	public GameObject carSelectionNotEnoughMoneyLabel;
	public GameObject carSelectionBonusCarsLabel;
	public UISlicedSprite carSelectionLockedStamp;
	// In game menu
	public UILabel gameCashBalance;
	// Car selection back buttons
	public GameObject carSelectionBackButtonMainMenu;
	public GameObject carSelectionBackButtonCupSelection;
	/// <summary>
	/// 0 shows the back button to the main menu (set by StartFreedrive), 1 shows the one to cup
	/// selection (set by ButtonTrack).
	/// </summary>
	public int backButtonTarget = 0;
	// Cup selection menu
	public UILabel cupSelectionWinPreviousCupToUnlock;
	public UISlicedSprite cupSelectionLockedStamp;
	public UILabel cupSelectionCupName;
	public UILabel cupSelectionYourCash;
	public UILabel cupSelectionCupInfoText;
	public UILabel[] cupSelectionNumbers;
	public UILabel[] cupSelectionTrackNames;
	public UILabel[] cupSelectionBestTimes;
	public GameObject[] cupSelectionButtons;
	public UILabel[] cupSelectionButtonText;
	public UISlicedSprite[] cupSelectionGreenHook;
	public GameObject cupSelectionUnlockNextCupButton;
	// Different menu gameobjects
	public GameObject cameraBackground;
	public GameObject menuMain;
	public GameObject menuFreedriveLocked;
	public GameObject menuFreedrive;
	public GameObject menuCarSelection;
	public GameObject menuCupSelection;
	public GameObject menuGame;
	public GameObject menuGamePause;
	// Freerive locked
	public UILabel freedriveLockedLabelMain;
	public UILabel freedriveLockedLabelSilverCup;
	public UILabel freedriveLockedMoney;
	/// <summary>
	/// StartFreedrive compares playerCash against this, and UnlockFreedrive charges it through
	/// BuyItem.
	/// </summary>
	public int unlockPriceFreedriving = 500000;
	public GameObject freedriveLockedUnlockButton;
	
	public float raceOverScreenTimeout;
	
	public Light demoCarLight;
	
	/// <summary>
	/// Index into trackDatabase.cupRaces, restored from SELECTED_CUP in Start and saved on every
	/// change; with selectedRace it addresses the track read by GetCurrentTrackRecordTime and
	/// written by StoreNewLapRecord.
	/// </summary>
	private int selectedCup;
	private int selectedRace;
	
	public RatingManager[] ratings;  // [0] highSpeed - [1] maxAcceleration - [2] maxtorque - [3] maxSteeringAngle - [4] weight - [5] suspensionForce
	
	public Array gcTimes;  // GC Lap times, collected during a cup race
	
	/// <summary>
	/// Restores the last chosen cup, lights the demo car and starts the intro coroutine; the
	/// background plane starts hidden.
	/// </summary>
	public virtual void Start()
	{
		gcTimes = new Array();
		selectedCup = PlayerPrefs.GetInt("SELECTED_CUP",0);
		demoCarLight.enabled = true;
		StartCoroutine(IntroSplashScreens());
		menuBackgroundPlane.ToggleDisplay(false);
	}
	
	/// <summary>
	/// After half a second the random demo car is spawned and the camera is placed at height 5 for
	/// the menu view.
	/// </summary>
	public virtual IEnumerator IntroSplashScreens()
	{
		yield return new WaitForSeconds(0.5f);
		ShowMainMenuDemoCar();		
		// move camera
		CameraManager.GetInstance().SetPosition(new Vector3(0,5,0));
	}
	
	public virtual void ShowMainMenuDemoCar()
	{
		// Integer Random.Range excludes the upper bound, so only cars 0 to 24 are picked and the
		// cars at 25 and above, which car selection treats as bonus cars, never appear here.
		GameManager.GetInstance().selectedCar = UnityEngine.Random.Range(0,25);
		StartCoroutine(ShowDemoCar(false));
	}

	/// <summary>
	/// Help and options hide the demo car; leaving either one picks a new random car through
	/// ShowMainMenuDemoCar.
	/// </summary>
	public virtual void ShowHelpMenu()
	{
		StartCoroutine(DestroyDemoCar());
	}

	public virtual void LeaveHelpMenu()
	{
		ShowMainMenuDemoCar();
	}

	public virtual void LeaveOptionsMenu()
	{
		ShowMainMenuDemoCar();
	}
	
	public virtual void ShowOptionsMenu()
	{
		// hide demo car while in options menu
		StartCoroutine(DestroyDemoCar());
		// volume
		float vol = SoundManager.GetInstance().GetSoundVolume() / 100f;
		// Both managers report volume on a 0..100 scale while the sliders use 0..1, so 80 becomes
		// 0.8.
		float m = MusicManager.GetInstance().GetMusicVolume() / 100f;
		volSlider.sliderValue = vol;
		musicSlider.sliderValue = m;
		// steering
		float sst = InputManager.GetInstance().steeringSensitivity;  // between [1..2]
		// Sensitivity is kept in 1..2 and the slider in 0..1: 1.4 shows as 0.4, and
		// SetSteeringSensitivity adds the 1 back.
		sst -= 1;
		steeringSensitivitySlider.sliderValue = sst;
		
		// IN_AIR_CONTROL defaults to 1, so the checkbox is ticked until the player turns it off.
		int iac = PlayerPrefs.GetInt("IN_AIR_CONTROL",1);
		if (1 == iac)
			balancingCheckbox.isChecked=true;
		else
			balancingCheckbox.isChecked=false;
		
		// Y-AXIS holds 1 for "Forward" and -1 for "Backward"; any value other than 1 displays
		// Backward.
		int yax = PlayerPrefs.GetInt("Y-AXIS",1);
		if (1 == yax)
			popupList.selection = "Forward";
		else
			popupList.selection = "Backward";
	}
	
	public virtual void SetSteeringSensitivity(float value)
	{
		// Reverses the options mapping: slider 0.4 stores 1.4, both in InputManager and under the
		// steeringSensitivity key.
		InputManager.GetInstance().steeringSensitivity = 1+value;
		PlayerPrefs.SetFloat("steeringSensitivity",InputManager.GetInstance().steeringSensitivity);
		PlayerPrefs.Save();
	}
	
	public virtual void CheckboxBalancing()
	{
		// Turning in-air control off also clears IN_AIR_HELP, while turning it on leaves that key
		// alone; the player car is then refreshed so it picks up the setting.
		if (balancingCheckbox.isChecked)
		{
			PlayerPrefs.SetInt("IN_AIR_CONTROL",1);
			PlayerPrefs.Save();
		}
		else
		{
			PlayerPrefs.SetInt("IN_AIR_CONTROL",0);
			PlayerPrefs.SetInt("IN_AIR_HELP",0);
			PlayerPrefs.Save();
		}
		GameManager.GetInstance().UpdatePlayerCarInAirControls();
	}
	
	public virtual void BalanceChange()
	{
		string itemSelected = popupList.selection;
		// Case-insensitive match on the popup text; every other selection, not only "Backward",
		// stores -1.
		if (itemSelected.ToLower().Equals("forward"))
		{
			PlayerPrefs.SetInt("Y-AXIS",1);
			GameManager.GetInstance().UpdatePlayerCarInAirYAxis();
		}
		else
		{
			PlayerPrefs.SetInt("Y-AXIS",-1);
			GameManager.GetInstance().UpdatePlayerCarInAirYAxis();
		}		
		PlayerPrefs.Save();
	}
	
	public virtual void HACKME()
	{
		StartCoroutine("_HACKME");
	}
	
	/// <summary>
	/// Started by name from HACKME; after one frame it sets FREEDRIVE_UNLOCKED to 1 and replaces
	/// playerCash with 800000 instead of adding to it, then saves both.
	/// </summary>
	public virtual IEnumerator _HACKME()
	{
		yield return null;
		PlayerPrefs.SetInt("FREEDRIVE_UNLOCKED",1);
		GameManager.GetInstance().playerCash = 800000;
		GameManager.GetInstance().SavePlayerCash();
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// Sets raceMode to FREEDRIVE first. Then it either fills the locked screen with its
	/// requirements or, when FREEDRIVE_UNLOCKED is nonzero, goes to car selection with the
	/// main-menu back button.
	/// </summary>
	public virtual IEnumerator StartFreedrive()
	{
		// move out off screen
		MoveDemoCar.GetInstance().SetOuterPos();				
		Destroy(currentSelectedCar);
		currentSelectedCar = null;
		// show ads
		ShowAds(0.5f);
		// Start GameMode
		GameManager.GetInstance().raceMode = RaceMode.FREEDRIVE;
		int freedriveUnlocked = PlayerPrefs.GetInt("FREEDRIVE_UNLOCKED",0);
		MoveDemoCar.GetInstance().SetOuterPos();
		if (freedriveUnlocked == 0)
		{
			// In the locked branch the menu swap waits one frame after the demo car was destroyed.
			yield return null;
			// menu
			menuMain.SetActiveRecursively(false);
			menuFreedriveLocked.SetActiveRecursively(true);			
			// set labels correctly
			freedriveLockedLabelMain.text = "[ff3300]Free Driving is locked.\n[ffffff]To unlock, you need first to win the Silver Cup and then unlock this game mode for "+Globals.FormatPrice(unlockPriceFreedriving)+".";
			// Bracketed hex codes in the label strings are colour tags: red marks a missing
			// requirement and green a met one. cupRaces[1] is the cup that the message calls the
			// Silver Cup.
			if (trackDatabase.cupRaces[1].unlocked)
				freedriveLockedLabelSilverCup.text = "Silver Cup unlocked: [00ff33]Yes";
			else
				freedriveLockedLabelSilverCup.text = "Silver Cup unlocked: [ff3300]No";
			// calculate message
			string tooLessMoney = String.Empty;
			string colorText = String.Empty;
			// Only one of the two strings gets text: short of cash appends a red "(Not enough)"
			// after the amount, otherwise the amount itself turns green.
			if (GameManager.GetInstance().playerCash < unlockPriceFreedriving)
				tooLessMoney += "[ff3300](Not enough)";
			else
				colorText = "[00ff33]";
			string enoughMoneyToUnlock = "Cash balance: "+colorText+Globals.FormatPrice(GameManager.GetInstance().playerCash)+" "+tooLessMoney;
			freedriveLockedMoney.text = enoughMoneyToUnlock;
			// The unlock button is hidden first and shown only when both listed requirements hold:
			// Silver Cup unlocked and playerCash at least unlockPriceFreedriving.
			freedriveLockedUnlockButton.SetActiveRecursively(false);
			if (trackDatabase.cupRaces[1].unlocked && GameManager.GetInstance().playerCash >= unlockPriceFreedriving)
				freedriveLockedUnlockButton.SetActiveRecursively(true);
		}
		else
		{
			menuMain.SetActiveRecursively(false);
			MoveDemoCar.GetInstance().SetOuterPos();				
			Destroy(currentSelectedCar);
			currentSelectedCar = null;
			// Shows the car last saved under SELECTED_CAR, not the random menu car.
			GameManager.GetInstance().selectedCar = PlayerPrefs.GetInt("SELECTED_CAR",0);
			StartCoroutine(ShowDemoCar(true));
			// currentSelectedCar was just set to null, and ShowDemoCar assigns the new car only
			// after its own one-frame yield, so the car-selection setup that reads that field runs
			// a frame later.
			yield return null;
			// menu
			menuFreedriveLocked.SetActiveRecursively(false);
			menuCarSelection.SetActiveRecursively(true);		
			backButtonTarget = 0;
			ShowCarSelectionMenu();
		}
	}
	
	public virtual void UnlockFreedrive()
	{
		// The flag is saved before BuyItem runs; the button that leads here appears only when
		// StartFreedrive found the Silver Cup unlocked and enough cash.
		PlayerPrefs.SetInt("FREEDRIVE_UNLOCKED",1);
		PlayerPrefs.Save();
		StartCoroutine(GameManager.GetInstance().BuyItem(unlockPriceFreedriving));
		menuFreedriveLocked.SetActiveRecursively(false);
		menuFreedrive.SetActiveRecursively(true);
		// Sound 11 plays 0.9 s later.
		StartCoroutine(SoundManager.GetInstance().PlayDelayedSound(11,0.9f));  // cash register sound
	}
	
	public virtual IEnumerator ShowDemoCar(bool playStampSound)
	{
		// The flag only sets the stamp timestamps; the car is replaced either way.
		if (playStampSound)
		{
			showLockedStamp = Time.time + STAMP_DELAY_TIME;  // this delay time also controls the sound (STAMP_DELAY_TIME-0.15f)
			playLockedStampSound = Time.time + STAMP_DELAY_TIME - 0.15f;
		}
		// wait for end of frame if we are exiting race mode; destroying and creating a car takes a while
		yield return null;
		// After the frame wait, the old car is removed and the runner reset. The car for
		// GameManager.selectedCar is spawned at the rotator's origin, turned 45 degrees, handed to
		// MoveDemoCar and flown into view.
		Destroy(currentSelectedCar);
		MoveDemoCar.GetInstance().SetOuterPos();
		currentSelectedCar = GameManager.GetInstance().SpawnDemoCar(GameManager.GetInstance().selectedCar);
		currentSelectedCar.transform.parent = demoCarRotateObject.transform;
		currentSelectedCar.transform.localPosition = Vector3.zero;
		currentSelectedCar.transform.localEulerAngles = new Vector3(0,45,0);
		MoveDemoCar.GetInstance().carObject = currentSelectedCar;
		MoveDemoCar.GetInstance().FlyShowPos();
	}
	
	/// <summary>
	/// Waits one frame, then moves the runner out and destroys the car.
	/// </summary>
	public virtual IEnumerator DestroyDemoCar()
	{
		yield return null;
		MoveDemoCar.GetInstance().SetOuterPos();							
		Destroy(currentSelectedCar);
		currentSelectedCar = null;
	}
	
	/// <summary>
	/// Refreshes category, name and cash, hides the warning and stamp, and picks the back button
	/// from backButtonTarget. An ad is shown with a 0.2 threshold.
	/// </summary>
	public virtual void ShowCarSelectionMenu()
	{
		UpdateCarCategoryButton();
		UpdateCarSelectionLabel();
		// hide stuff
		carSelectionNotEnoughMoneyLabel.SetActiveRecursively(false);
		UpdatePlayerCash();
		carSelectionLockedStamp.enabled = false;
		// back button
		if (backButtonTarget == 0)  // main menu
		{
			carSelectionBackButtonMainMenu.SetActiveRecursively(true);
			carSelectionBackButtonCupSelection.SetActiveRecursively(false);
		}
		else  // cup menu
		{
			carSelectionBackButtonMainMenu.SetActiveRecursively(false);
			carSelectionBackButtonCupSelection.SetActiveRecursively(true);
		}
		
		ShowAds(0.2f);
	}
	
	public virtual void UpdateCarCategoryButton()
	{
		// Needs a non-null currentSelectedCar. The category enum's name is shown with its
		// underscores turned into spaces.
		Car carScript = (Car)currentSelectedCar.GetComponent(typeof(Car));
		if (carScript)
		{
			carCategoryLabel.text = (""+carScript.carCategory).Replace("_"," ");
			UpdateCarSelectionLabel();
		}
	}
	
	public virtual void UpdateCarSelectionLabel()
	{
		StartCoroutine("_UpdateCarSelectionLabel");
	}
	
	public virtual IEnumerator _UpdateCarSelectionLabel()
	{
		// Runs a frame after being requested and first hides any stamp left over from the previous
		// car.
		yield return null;
		carSelectionLockedStamp.enabled = false;
		Car carScript = (Car)currentSelectedCar.GetComponent(typeof(Car));
		if (carScript)
		{
			carSelectionCarLabel.text = carScript.carName;
			UpdateCarStats(carScript);
			carSelectionCarPrice.enabled = false;
			// A carUnlockStatus of 0 means locked; any other value shows the race button and hides
			// the buy button.
			if (GameManager.GetInstance().carUnlockStatus[GameManager.GetInstance().selectedCar] == 0)
			{
				carSelectionRaceButton.SetActiveRecursively(false);
				StartCoroutine(LockedStamp());
				// The price shown comes from the prefab at the selected index rather than from the
				// spawned instance.
				carScript = (Car)GameManager.GetInstance().carPrefabs[GameManager.GetInstance().selectedCar].GetComponent(typeof(Car));
				// Locked cars at index 25 and above cannot be bought here: only the bonus label
				// appears, with no buy button and no price.
				if (GameManager.GetInstance().selectedCar >= 25)
				{
					carSelectionBonusCarsLabel.SetActiveRecursively(true);
					carSelectionNotEnoughMoneyLabel.SetActiveRecursively(false);
					carSelectionBuyButton.SetActiveRecursively(false);
					carSelectionRaceButton.SetActiveRecursively(false);
				}
				else
				{
					carSelectionBonusCarsLabel.SetActiveRecursively(false);
					carSelectionNotEnoughMoneyLabel.SetActiveRecursively(false);
					carSelectionBuyButton.SetActiveRecursively(true);
					carSelectionRaceButton.SetActiveRecursively(false);
					carSelectionCarPrice.enabled = true;
					carSelectionCarPrice.text = "Cost: "+Globals.FormatPrice(carScript.unlockPrice);
				}
			}
			else
			{
				carSelectionNotEnoughMoneyLabel.SetActiveRecursively(false);
				carSelectionBonusCarsLabel.SetActiveRecursively(false);
				carSelectionRaceButton.SetActiveRecursively(true);
				carSelectionBuyButton.SetActiveRecursively(false);
			}		
		}
	}
	
	/// <summary>
	/// 0.6 s after the request, sound 12 plays and the stamp appears; one is started for each
	/// refresh of a locked car's label.
	/// </summary>
	public virtual IEnumerator LockedStamp()
	{
		yield return new WaitForSeconds(0.6f);
		SoundManager.GetInstance().PlaySound(12);  // placed the stamp
		carSelectionLockedStamp.enabled = true;
	}
	
	/// <summary>
	/// Steps through categories by jumping to a fixed index: a category 0 car goes to car 10, 1 to
	/// 20, 2 to 25 and 3 back to 0, while other values change nothing. The jump is saved and shown,
	/// and the category label is refreshed a frame later.
	/// </summary>
	public virtual IEnumerator ToggleCarCategory()
	{
		Car carScript = (Car)currentSelectedCar.GetComponent(typeof(Car));
		int curCar = (int)carScript.carCategory;
		switch(curCar)
		{
		case 0:  // compacts
			// show midsize cars
			GameManager.GetInstance().selectedCar = 10;
			GameManager.GetInstance().SaveCurrentlySelectedCar();
			StartCoroutine(ShowDemoCar(true));
		break;
		case 1:  // midsize
			// show luxury cars
			GameManager.GetInstance().selectedCar = 20;
			GameManager.GetInstance().SaveCurrentlySelectedCar();
			StartCoroutine(ShowDemoCar(true));
		break;
		case 2:  // luxury
			// show unknown car
			GameManager.GetInstance().selectedCar = 25;
			GameManager.GetInstance().SaveCurrentlySelectedCar();
			StartCoroutine(ShowDemoCar(true));
		break;
		case 3:  // unknown
			// show compact cars
			GameManager.GetInstance().selectedCar = 0;
			GameManager.GetInstance().SaveCurrentlySelectedCar();
			StartCoroutine(ShowDemoCar(true));
		break;
		}
		yield return null;
		UpdateCarCategoryButton();
	}
	
	public virtual void NextCar()
	{
		// Stops at the last prefab index: with 30 prefabs, car 29 stays put, but the label is
		// still refreshed.
		if (GameManager.GetInstance().selectedCar < GameManager.GetInstance().carPrefabs.Length-1)
		{
			GameManager.GetInstance().selectedCar++;
			StartCoroutine(ShowDemoCar(true));
			GameManager.GetInstance().SaveCurrentlySelectedCar();
		}
		UpdateCarSelectionLabel();
	}
	
	public virtual void PreviousCar()
	{
		// Stops at 0; the label is refreshed even when nothing changed.
		if (GameManager.GetInstance().selectedCar > 0)
		{
			GameManager.GetInstance().selectedCar--;
			StartCoroutine(ShowDemoCar(true));
			GameManager.GetInstance().SaveCurrentlySelectedCar();
		}		
		UpdateCarSelectionLabel();
	}
	
	public virtual void CarSelectionRaceButton()
	{
		// In both cases the demo car flies out and is destroyed; raceMode decides whether a cup
		// race or free drive starts.
		if (GameManager.GetInstance().raceMode == RaceMode.CUP)
		{
			SwitchMenuGameStart();
			MoveDemoCar.GetInstance().FlyOuterPos();				
			Destroy(currentSelectedCar);
			currentSelectedCar = null;
		}
		else
		{
			SwitchMenuFreedriveStart();
			MoveDemoCar.GetInstance().FlyOuterPos();				
			Destroy(currentSelectedCar);
			currentSelectedCar = null;
		}
	}
	
	public virtual void SwitchMenuGameStart()
	{
		// Invoked by name; it begins a background fade and passes the plane this GameObject and
		// the name of the method that completes the switch.
		StartCoroutine("_SwitchMenuGameStart");
	}
	
	public virtual void _SwitchMenuGameStart()
	{
		// fade out menu background
		StartCoroutine(menuBackgroundPlane.FadeInWithSpeed(0,2f,this.gameObject,"_SwitchMenuGameStart_internal") );
	}
	
	public virtual void _SwitchMenuGameStart_internal()
	{
		// Runs after the fade. It resets the collected lap times for the new cup race, turns off
		// the demo light, runs a generation-0 collection and lifts the camera to height 150. Then
		// it starts the race and swaps the menus.
		menuState = MenuState.GAME;
		gcTimes = new Array();
		demoCarLight.enabled = false;
		GC.Collect(0);
		CameraManager.GetInstance().SetPosition(new Vector3(0,150,0));
		StartCoroutine(GameManager.GetInstance().StartRace());		
		menuBackgroundPlane.FadeOutWithSpeed(1f,2f);
		menuCarSelection.SetActiveRecursively(false);
		menuGame.SetActiveRecursively(true);	
		cameraBackground.SetActiveRecursively(false);
	}
	
	public virtual void SwitchMenuFreedriveStart()
	{
		StartCoroutine("_SwitchMenuFreedriveStart");
	}
	
	public virtual void _SwitchMenuFreedriveStart()
	{
		// fade out menu background
		StartCoroutine(menuBackgroundPlane.FadeInWithSpeed(0,2f,this.gameObject,"_SwitchMenuFreedriveStart_internal") );
	}
	
	public virtual void _SwitchMenuFreedriveStart_internal()
	{
		// Same switch as the cup start, but it starts free drive, leaves gcTimes untouched and
		// passes 0 instead of 1 as the first fade argument.
		StartCoroutine(GameManager.GetInstance().StartFreedrive());
		menuState = MenuState.GAME;
		demoCarLight.enabled = false;
		CameraManager.GetInstance().SetPosition(new Vector3(0,150,0));
		menuBackgroundPlane.FadeOutWithSpeed(0f,2f);
		menuCarSelection.SetActiveRecursively(false);
		menuGame.SetActiveRecursively(true);	
		cameraBackground.SetActiveRecursively(false);
	}
	
	public virtual void CarSelectionBuyButton()
	{
		// The price that is checked and charged is the spawned car's unlockPrice.
		Car carScript = (Car)currentSelectedCar.GetComponent(typeof(Car));
		if (GameManager.GetInstance().playerCash >= carScript.unlockPrice)
		{			
			// deduct cash
			StartCoroutine(GameManager.GetInstance().BuyItem(carScript.unlockPrice));
			// Unlock car
			GameManager.GetInstance().carUnlockStatus[GameManager.GetInstance().selectedCar] = 1;
			// Marks the selected index as owned and saves it; the label refresh below then shows
			// the race button.
			GameManager.GetInstance().SaveCarUnlockStatus();
		}
		else
		{
			// Short of cash: sound 10 and the blinking warning instead of a purchase.
			SoundManager.GetInstance().PlaySound(10);  // show money sound
			StartCoroutine(BlinkNotEnoughMoney());
		}
		UpdatePlayerCash();
		UpdateCarSelectionLabel();
	}
	
	public virtual void UpdatePlayerCash()
	{
		carSelectionPlayerCash.text = "Cash: "+Globals.FormatPrice(GameManager.GetInstance().playerCash);
	}
	
	/// <summary>
	/// Three on-off cycles of 0.2 s each, one second of waits in all, ending hidden.
	/// </summary>
	public virtual IEnumerator BlinkNotEnoughMoney()
	{
		// blink 3 times
		carSelectionNotEnoughMoneyLabel.SetActiveRecursively(true);
		yield return new WaitForSeconds(0.2f);
		carSelectionNotEnoughMoneyLabel.SetActiveRecursively(false);
		yield return new WaitForSeconds(0.2f);
		carSelectionNotEnoughMoneyLabel.SetActiveRecursively(true);
		yield return new WaitForSeconds(0.2f);
		carSelectionNotEnoughMoneyLabel.SetActiveRecursively(false);
		yield return new WaitForSeconds(0.2f);
		carSelectionNotEnoughMoneyLabel.SetActiveRecursively(true);
		yield return new WaitForSeconds(0.2f);
		carSelectionNotEnoughMoneyLabel.SetActiveRecursively(false);
	}
	
	/// <summary>
	/// Each bar is the stat's position within a GameManager Vector2 range, x as minimum and y as
	/// maximum. range - (y - value) reduces to value - x, so with x=100, y=200 and a high speed of
	/// 150 the bar gets 50/100 = 0.5. Values outside the range give below 0 or above 1.
	/// </summary>
	public virtual void UpdateCarStats(Car carScript)
	{
		float range = 0;
		float steps = 0;
		// high speed
		range = GameManager.GetInstance().carDataHighspeed.y - GameManager.GetInstance().carDataHighspeed.x;
		steps = range - (GameManager.GetInstance().carDataHighspeed.y - carScript.highSpeed);
		ratings[0].SetPercentage(steps/range);
		// acceleration
		range = GameManager.GetInstance().carDataAcceleration.y - GameManager.GetInstance().carDataAcceleration.x;
		steps = range - (GameManager.GetInstance().carDataAcceleration.y - carScript.maxAcceleration);
		ratings[1].SetPercentage(steps/range);
		// torque
		range = GameManager.GetInstance().carDataTorque.y - GameManager.GetInstance().carDataTorque.x;
		steps = range - (GameManager.GetInstance().carDataTorque.y - carScript.maxTorque);
		ratings[2].SetPercentage(steps/range);				
		// steering angle
		range = GameManager.GetInstance().carDataSteeringAngle.y - GameManager.GetInstance().carDataSteeringAngle.x;
		steps = range - (GameManager.GetInstance().carDataSteeringAngle.y - carScript.maxSteeringAngle);
		ratings[3].SetPercentage(steps/range);		
		// weight
		range = GameManager.GetInstance().carDataWeight.y - GameManager.GetInstance().carDataWeight.x;
		// Weight uses the rigidbody mass of the car passed in.
		steps = range - (GameManager.GetInstance().carDataWeight.y - carScript.rigidbody.mass);
		ratings[4].SetPercentage(steps/range);		
		// shocks
		range = GameManager.GetInstance().carDataShocks.y - GameManager.GetInstance().carDataShocks.x;
		steps = range - (GameManager.GetInstance().carDataShocks.y - carScript.suspensionForce);
		ratings[5].SetPercentage(steps/range);		
	}
	
	public virtual void SetInGameCash(string text)
	{
		gameCashBalance.text = text;
	}

	public virtual void GamePauseMenu()
	{
		// Only a started race can pause. timeScale 0 freezes physics and scaled timers, and
		// AudioListener.pause silences audio until GameUnpause.
		if (GameManager.GetInstance().raceStatus == RaceStatus.STARTED)
		{
			GameManager.GetInstance().raceStatus = RaceStatus.PAUSED;
			menuState = MenuState.PAUSE;
			AudioListener.pause = true;
			Time.timeScale = 0;
			menuGamePause.SetActiveRecursively(true);
			menuGame.SetActiveRecursively(false);
		}
	}
	
	public virtual void GameUnpause()
	{
		// Resumes without checking the current status, restoring timeScale 1 and audio.
		GameManager.GetInstance().raceStatus = RaceStatus.STARTED;
		menuState = MenuState.GAME;
		AudioListener.pause = false;
		Time.timeScale = 1;
		menuGamePause.SetActiveRecursively(false);
		menuGame.SetActiveRecursively(true);
	}
	
	public virtual void GameAbortGame()
	{
		// Time must run again before the exit coroutine starts, because its WaitForSeconds waits
		// use scaled time and would not finish at timeScale 0.
		Time.timeScale = 1;
		AudioListener.pause = false;
		StartCoroutine(SwitchMenuAwayFromRaceOver());
	}
	
	/// <summary>
	/// Exit from the pause menu: half-visible background and, in free drive, the earnings announced
	/// and passed to BuyItem negated. HUD elements fade out, then a fade ends in
	/// _SwitchMenuAwayFromRaceOver.
	/// </summary>
	public virtual IEnumerator SwitchMenuAwayFromRaceOver()
	{
		// fade out menu background
		menuGamePause.SetActiveRecursively(false);
		menuBackgroundPlane.SetAlpha(0.5f);
		menuState = MenuState.NO_ACTION;
		// total freedrive cash
		if (GameManager.GetInstance().raceMode == RaceMode.FREEDRIVE)
		{
			HUDMessageManager.GetInstance().AddMessage("Total Freedrive Cash: "+Globals.FormatPrice(HUDCashManager.GetInstance().GetCash()),1.8f);
			// The 0.2 s and 1.8 s waits cover the 1.8 s message before the cars are removed.
			yield return new WaitForSeconds(0.2f);
			StartCoroutine(GameManager.GetInstance().BuyItem(-HUDCashManager.GetInstance().GetCash()));				
			yield return new WaitForSeconds(1.8f);
		}
		GameManager.GetInstance().PrepareRemoveCars();
		HUDRankingManager.GetInstance().FadeOut();
		HUDLapsManager.GetInstance().FadeOut();
		HUDLaptimeManager.GetInstance().FadeOut();
		StartCoroutine(HUDRaceOverManager.GetInstance().FadeOut());
		StartCoroutine(HUDRaceOverFlagManager.GetInstance().FadeOut());
		HUDMessageManager.GetInstance().FadeOut();
		HUDCrashCashMessageManager.GetInstance().FadeOut();
		InputManager.GetInstance().FadeOut();
		CameraManager.GetInstance().ArrowFadeOut();
		StartCoroutine(menuBackgroundPlane.FadeInWithSpeedFromAlpha(0,0.9f,0.5f,this.gameObject,"_SwitchMenuAwayFromRaceOver") );
	}
	
	/// <summary>
	/// Final exit step: restores the background camera and demo light and cleans up the race. It
	/// returns to cup-selection state for cups, or to the main menu with a new random demo car
	/// otherwise; menuMain is activated in both cases.
	/// </summary>
	public virtual void _SwitchMenuAwayFromRaceOver()
	{
		// activate background camera
		cameraBackground.SetActiveRecursively(true);
		demoCarLight.enabled = true;
		// delete objects
		GameManager.GetInstance().CleanupRace();
		if (GameManager.GetInstance().raceMode == RaceMode.CUP)
			menuState = MenuState.CUP_SELECTION;
		else
		{
			menuState = MenuState.MAIN;
			ShowMainMenuDemoCar();
		}
		
		menuBackgroundPlane.FadeOutWithSpeed(0,2f);
		menuMain.SetActiveRecursively(true);
	}
	
	//
	// Cup selection
	//
	
	public virtual void ShowCupSelectionMenu()
	{
		// Sets raceMode to CUP so the later race button starts a cup race, removes the demo car,
		// and may show an ad with a 0.5 threshold.
		Debug.Log("ShowCupSelectionMenu...");
		// The hint and the stamp start hidden; UpdateCup shows them again if the cup is locked.
		cupSelectionWinPreviousCupToUnlock.enabled = cupSelectionLockedStamp.enabled = false;
		cupSelectionUnlockNextCupButton.SetActiveRecursively(false);
		UpdateCupName();
		UpdateCup();
		// move out demo car
		MoveDemoCar.GetInstance().SetOuterPos();				
		Destroy(currentSelectedCar);
		currentSelectedCar = null;
		// Define GameMode
		GameManager.GetInstance().raceMode = RaceMode.CUP;
		// show ads
		ShowAds(0.5f);
	}
	
	/// <summary>
	/// An ad is shown when a random value in 0..1 is below threshold, so 0.2 gives about a
	/// one-in-five chance. A second draw picks ChartBoostAndroid or TapjoyAndroid about equally.
	/// </summary>
	public virtual void ShowAds(float threshold)
	{
		float r = UnityEngine.Random.value;
		Debug.Log("ShowAds: "+r+" < "+threshold);
		if (r >= threshold)
			return;
		Debug.Log("SHOW ADS!!!!!!!!");
		if (UnityEngine.Random.value > 0.5f)
		{
			Debug.Log("SHOW CHARTBOOST");
			ChartBoostAndroid.showInterstitial(null);
		}
		else
		{
			Debug.Log("SHOW TapJoy");
			TapjoyAndroid.showFeaturedApp();
		}
	}
	
	public virtual void UpdateCupName()
	{
		// selectedCup must be a valid cupRaces index; NextCup and PreviousCup keep it in bounds.
		cupSelectionCupName.text = trackDatabase.cupRaces[selectedCup].name;
	}
	
	public virtual void NextCup()
	{
		// Stops at the last cup and saves SELECTED_CUP only on a change; the display is refreshed
		// either way.
		if (selectedCup < trackDatabase.cupRaces.Length-1)
		{
			selectedCup++;
			PlayerPrefs.SetInt("SELECTED_CUP",selectedCup);
			PlayerPrefs.Save();
		}
		
		UpdateCupName();
		UpdateCup();
	}
	
	public virtual void PreviousCup()
	{
		if (selectedCup > 0)
		{
			selectedCup--;
			PlayerPrefs.SetInt("SELECTED_CUP",selectedCup);
			PlayerPrefs.Save();
		}
		
		UpdateCupName();
		UpdateCup();
	}
	
	/// <summary>
	/// Hides everything, then either fills five track rows for an unlocked cup or shows only the
	/// stamp and hint for a locked one. Each cup needs at least five tracks, and each UI array
	/// needs five entries.
	/// </summary>
	public virtual void UpdateCup()
	{
		// hide all stuff
		for (int i=0;i<5;i++)
		{
			cupSelectionNumbers[i].enabled = cupSelectionTrackNames[i].enabled = cupSelectionBestTimes[i].enabled = cupSelectionGreenHook[i].enabled = false;
			cupSelectionButtons[i].SetActiveRecursively(false);
		}
		cupSelectionWinPreviousCupToUnlock.enabled = false;
		cupSelectionYourCash.enabled = cupSelectionCupInfoText.enabled = false;
		cupSelectionUnlockNextCupButton.SetActiveRecursively(false);
		cupSelectionLockedStamp.enabled = false;
		bool allTracksWon;
		if (trackDatabase.cupRaces[selectedCup].unlocked)
		{
			allTracksWon = true;
			// show info text
			cupSelectionYourCash.enabled = cupSelectionCupInfoText.enabled = true;
			cupSelectionYourCash.text = "Your cash balance: "+Globals.FormatPrice(GameManager.GetInstance().playerCash);
			cupSelectionCupInfoText.text = trackDatabase.cupRaces[selectedCup].overviewDisplayText;
			// show cup details
			for (int i=0;i<5;i++)
			{
				cupSelectionNumbers[i].enabled = cupSelectionTrackNames[i].enabled = cupSelectionBestTimes[i].enabled = true;
				cupSelectionButtons[i].SetActiveRecursively(true);
				cupSelectionTrackNames[i].text = trackDatabase.cupRaces[selectedCup].cupTracks[i].name;
				// Lap times at or above 999990 display as 0:00, the same as no time.
				if (trackDatabase.cupRaces[selectedCup].cupTracks[i].bestLapTime >= 999990)
					cupSelectionBestTimes[i].text = "0:00";
				else
					cupSelectionBestTimes[i].text = GetTimeStringFormatted(trackDatabase.cupRaces[selectedCup].cupTracks[i].bestLapTime);
				if (trackDatabase.cupRaces[selectedCup].cupTracks[i].won)
					cupSelectionGreenHook[i].enabled = true;
				else
				{
					cupSelectionGreenHook[i].enabled = false;
					// A single unwon track keeps the next-cup button hidden.
					allTracksWon = false;
				}
				// Unlocked tracks get a Race button; locked ones show their price as the button
				// text.
				if (trackDatabase.cupRaces[selectedCup].cupTracks[i].unlocked)
					cupSelectionButtonText[i].text = "Race";
				else
					cupSelectionButtonText[i].text = Globals.FormatPrice(trackDatabase.cupRaces[selectedCup].cupTracks[i].unlockPrice);
			}
			// The next-cup button needs all five tracks won, a following cup to exist and that cup
			// to be still locked.
			if (allTracksWon)
				if (selectedCup+1 < trackDatabase.cupRaces.Length)
					if (!trackDatabase.cupRaces[selectedCup+1].unlocked)
						cupSelectionUnlockNextCupButton.SetActiveRecursively(true);
		}
		else
		{
			cupSelectionWinPreviousCupToUnlock.enabled = true;
			cupSelectionLockedStamp.enabled = true;
		}
	}
	
	public virtual void UnlockNextCupButton()
	{
		// selectedCup+1 is a valid index because UpdateCup shows this button only when a following
		// cup exists.
		trackDatabase.cupRaces[selectedCup+1].unlocked = true;
		GameManager.GetInstance().SavePlayerProgress();
		selectedCup ++;
		PlayerPrefs.SetInt("SELECTED_CUP",selectedCup);
		PlayerPrefs.Save();
		SoundManager.GetInstance().PlaySound(11);  // cash register sound
		// Redraws for the newly selected cup.
		UpdateCup();
		UpdateCupName();
	}
	
	/// <summary>
	/// The five buttons map to track indices 0 to 4.
	/// </summary>
	public virtual void ButtonTrack1()
	{
		StartCoroutine(ButtonTrack(0));
	}

	public virtual void ButtonTrack2()
	{
		StartCoroutine(ButtonTrack(1));
	}

	public virtual void ButtonTrack3()
	{
		StartCoroutine(ButtonTrack(2));
	}

	public virtual void ButtonTrack4()
	{
		StartCoroutine(ButtonTrack(3));
	}

	public virtual void ButtonTrack5()
	{
		StartCoroutine(ButtonTrack(4));
	}
	
	/// <summary>
	/// An unlocked track becomes selectedRace and leads to car selection with the cup back button.
	/// A locked track is bought when playerCash covers its unlockPrice; otherwise only sound 10
	/// plays.
	/// </summary>
	public virtual IEnumerator ButtonTrack(int number)
	{
		if (trackDatabase.cupRaces[selectedCup].cupTracks[number].unlocked)  // race
		{
			selectedRace = number;
			// destroy menu car
			MoveDemoCar.GetInstance().SetOuterPos();				
			Destroy(currentSelectedCar);
			currentSelectedCar = null;
			GameManager.GetInstance().selectedCar = PlayerPrefs.GetInt("SELECTED_CAR",0);
			StartCoroutine(ShowDemoCar(true));
			menuCupSelection.SetActiveRecursively(false);
			menuCarSelection.SetActiveRecursively(true);
			// The car-selection setup is deferred a frame, as in StartFreedrive, because the new
			// demo car is assigned after ShowDemoCar's one-frame yield.
			yield return null;
			// menu
			backButtonTarget = 1;
			ShowCarSelectionMenu();
		}
		else if (GameManager.GetInstance().playerCash >= trackDatabase.cupRaces[selectedCup].cupTracks[number].unlockPrice)  // buy
		{
			StartCoroutine(GameManager.GetInstance().BuyItem(trackDatabase.cupRaces[selectedCup].cupTracks[number].unlockPrice));				
			trackDatabase.cupRaces[selectedCup].cupTracks[number].unlocked = true;
			GameManager.GetInstance().SavePlayerProgress();
			// Redraws so the bought track now shows "Race".
			UpdateCup();
		}
		else  // not enough money
		{
			SoundManager.GetInstance().PlaySound(10);  // show money sound
		}
	}
	
	/// <summary>
	/// In free drive the session cash is announced and passed to BuyItem negated; then the
	/// background fades in and names _ButtonRaceOver to finish.
	/// </summary>
	public virtual IEnumerator ButtonRaceOver()
	{
		if (GameManager.GetInstance().raceMode == RaceMode.FREEDRIVE)
		{
			yield return new WaitForSeconds(0.4f);
			HUDMessageManager.GetInstance().AddMessage("Total Freedrive Cash: "+Globals.FormatPrice(HUDCashManager.GetInstance().GetCash()),1.8f);
			yield return new WaitForSeconds(0.2f);
			StartCoroutine(GameManager.GetInstance().BuyItem(-HUDCashManager.GetInstance().GetCash()));				
			yield return new WaitForSeconds(1.8f);
		}
		StartCoroutine(menuBackgroundPlane.FadeInWithSpeedFromAlpha(0,0.9f,0.5f,this.gameObject,"_ButtonRaceOver") );
	}
	
	public virtual IEnumerator _ButtonRaceOver()
	{
		menuGame.SetActiveRecursively(false);
		menuState = MenuState.NO_ACTION;
		GameManager.GetInstance().PrepareRemoveCars();
		HUDRankingManager.GetInstance().FadeOut();
		HUDLapsManager.GetInstance().FadeOut();
		HUDLaptimeManager.GetInstance().FadeOut();
		StartCoroutine(HUDRaceOverManager.GetInstance().FadeOut());
		StartCoroutine(HUDRaceOverFlagManager.GetInstance().FadeOut());
		HUDMessageManager.GetInstance().FadeOut();
		HUDCrashCashMessageManager.GetInstance().FadeOut();
		InputManager.GetInstance().FadeOut();
		CameraManager.GetInstance().ArrowFadeOut();
		demoCarLight.enabled = true;
		// The 1.2 s wait lets the HUD fades run before the race objects are cleaned up.
		yield return new WaitForSeconds(1.2f);
		// activate background camera
		cameraBackground.SetActiveRecursively(true);
		// delete objects
		GameManager.GetInstance().CleanupRace();
		// Cups return to the cup screen with refreshed times, and everything else returns to the
		// main menu with a random demo car.
		if (GameManager.GetInstance().raceMode == RaceMode.CUP)
		{			
			menuState = MenuState.CUP_SELECTION;
			menuCupSelection.SetActiveRecursively(true);
			UpdateCup();

			// gamecenter
			SubmitGameCenterHighscores();
		}
		else
		{
			menuState = MenuState.MAIN;
			ShowMainMenuDemoCar();
			menuMain.SetActiveRecursively(true);
		}

		menuBackgroundPlane.FadeOutWithSpeed(0,0.9f);
	}
	
	/// <summary>
	/// Formats to two decimals and turns either decimal separator into a colon, so 83.456 becomes
	/// "83:46", and a comma culture's "83,46" gives the same.
	/// </summary>
	public virtual string GetTimeStringFormatted(float time)
	{
		string returnString = time.ToString("f2");
		returnString = returnString.Replace(",",":");
		returnString = returnString.Replace(".",":");
		return returnString;
	}
	
	/// <summary>
	/// The car, cup and locked-screen back buttons all do the same thing: remove the current car
	/// and respawn the one at GameManager.selectedCar with the stamp timers set.
	/// </summary>
	public virtual void CarMenuBackButton()
	{
		// destroy demo car
		MoveDemoCar.GetInstance().SetOuterPos();				
		Destroy(currentSelectedCar);
		currentSelectedCar = null;
		StartCoroutine(ShowDemoCar(true));
	}
	
	public virtual void CupMenuBackButton()
	{
		// destroy demo car
		MoveDemoCar.GetInstance().SetOuterPos();				
		Destroy(currentSelectedCar);
		currentSelectedCar = null;
		StartCoroutine(ShowDemoCar(true));
	}
	
	public virtual void FreedriveLockedBackButton()
	{
		// destroy demo car
		MoveDemoCar.GetInstance().SetOuterPos();				
		Destroy(currentSelectedCar);
		currentSelectedCar = null;
		StartCoroutine(ShowDemoCar(true));
	}
	
	public virtual int GetSelectedCup()
	{
		return selectedCup;
	}

	public virtual int GetSelectedRace()
	{
		return selectedRace;
	}
	
	public virtual void SetMenuState(MenuState state)
	{
		menuState = state;
	}
	
	public virtual float GetCurrentTrackRecordTime()
	{
		// Reads the selectedCup and selectedRace pair set by ButtonTrack, which is the last track
		// chosen from the cup screen.
		return trackDatabase.cupRaces[selectedCup].cupTracks[selectedRace].bestLapTime;
	}
	
	public virtual void StoreNewLapRecord(float time)
	{
		// Writes the time as the record and saves progress; no comparison is made here.
		trackDatabase.cupRaces[selectedCup].cupTracks[selectedRace].bestLapTime = time;
		GameManager.GetInstance().SavePlayerProgress();
	}
	
	public virtual void StoreGameCenterLapTime(float timeForThisLap, string trackIdentifier)
	{
		// Each call appends one entry; gcTimes is emptied in Start and at each cup race start.
		GameCenterHighscore gcHighscore = new GameCenterHighscore();
		gcHighscore.time = timeForThisLap;
		gcHighscore.ladder = trackIdentifier;
		gcTimes.Add(gcHighscore);
	}
	
	public virtual void SubmitGameCenterHighscores()
	{
	}

	/// <summary>
	/// Respawns the demo car for GameManager.selectedCar on leaving that menu.
	/// </summary>
	public virtual void W3ILeaveMenu()
	{
		StartCoroutine(ShowDemoCar(true));
	}
	
	/// <summary>
	/// Only removes the demo car; nothing here spawns another.
	/// </summary>
	public virtual void EnterMoreMoney()
	{
		// move out old demo car
		MoveDemoCar.GetInstance().SetOuterPos();				
		Destroy(currentSelectedCar);
		currentSelectedCar = null;
	}

	/// <summary>
	/// Finds the Gui in the scene on first use and caches it; if none exists it logs and returns
	/// null.
	/// </summary>
	public static Gui GetInstance()
	{
		if (null == instance)
		{
			// find one
			instance = (Gui) UnityEngine.Object.FindObjectOfType(typeof(Gui));
			if (null == instance)
			{
				Debug.Log("Could not locate a Gui object. You have to have exactly one instance in the scene.");
			}
		}
		return instance;
	}

	public virtual void  OnApplicationQuit()
	{
		// Drops the cached reference so it is not kept past quit.
		instance = null;
	}
}
