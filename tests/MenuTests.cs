// Jobs 1 to 7: the start and the menus, driven by the messages that the scene's buttons send.
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// Counts the demo cars under the rotating stand. Menus remove the car, and leaving them brings
    /// exactly one back.
    /// </summary>
    static int DemoCars => Game.Find("Demo Car Rotate").transform.childCount;

    [Fact]
    public void Job01_Start_LoadsLevelsProgressAndFliesADemoCarIn()
    {
        // Game runs these settings before registering and loading the levels, so the start already
        // reads them.
        using var game = new Game(prefs: () =>
        {
            PlayerPrefs.SetInt("CASH", 1234);
            // One flag per car, separated by commas. Cars beyond the list read 0, so "1,0,1" gives
            // 1,0,1,0.
            PlayerPrefs.SetString("CAR_UNLOCK", "1,0,1");
            // One key:value entry per line, naming the cup, track and field. "Cup_1_unlocked"
            // unlocks the second cup.
            PlayerPrefs.SetString("TRACKDATA", "Cup_1_unlocked:1\nCup_0_track_0_unlocked:1\nCup_0_track_2_unlocked:1\nCup_0_track_2_won:1\nCup_0_track_2_bestLapTime:41.5\n");
            PlayerPrefs.Save();
        });
        // The start ends in level 2 with the music manager present.
        Assert.Equal(2, Host.LoadedLevel);
        Assert.NotNull(GameObject.Find("_MusicManager"));
        Assert.Equal(1234, Game.GM.playerCash);
        Assert.Equal(new[] { 1, 0, 1, 0 }, Game.GM.carUnlockStatus.Take(4));
        Track track = Game.GM.trackDatabase.cupRaces[0].cupTracks[2];
        Assert.True(track.unlocked && track.won && track.bestLapTime == 41.5f);
        Assert.True(Game.GM.trackDatabase.cupRaces[1].unlocked);
        // There is exactly one demo car. Its Car component is disabled, and its prefab index lies
        // from 0 to 24.
        Assert.Equal(1, DemoCars);
        Car demo = Game.Find("Demo Car Rotate").GetComponentInChildren();
        Assert.False(demo.enabled);
        Assert.InRange(demo.myCarPrefabIndex, 0, 24);
    }

    [Fact]
    public void Job02_Options_ShowSaveAndApplyTheSettings()
    {
        using var game = new Game(prefs: () =>
        {
            // Volumes are stored as whole percents and shown on sliders as fractions, so 40 shows
            // as 0.4. Sensitivity 1.5 shows as 0.5, and a slider at 0.7 later stores 1.7, so the
            // slider is sensitivity minus 1. Y-AXIS -1 shows "Backward".
            PlayerPrefs.SetInt("VOLUME", 40);
            PlayerPrefs.SetInt("MUSIC_VOLUME", 60);
            PlayerPrefs.SetFloat("steeringSensitivity", 1.5f);
            PlayerPrefs.SetInt("IN_AIR_CONTROL", 0);
            PlayerPrefs.SetInt("Y-AXIS", -1);
        });
        // Opening the options removes the demo car.
        Game.Tap("Gui", "ShowOptionsMenu");
        Assert.Equal(0, DemoCars);
        Assert.Equal(0.4f, Game.Get<UISlider>("SoundVolume").sliderValue, 3);
        Assert.Equal(0.6f, Game.Get<UISlider>("MusicVolume").sliderValue, 3);
        Assert.Equal(0.5f, Game.Get<UISlider>("SteeringSensitivity").sliderValue, 3);
        Assert.False(Game.Get<UICheckbox>("Balancing").isChecked);
        Assert.Equal("Backward", Game.Get<UIPopupList>("YAxis").selection);
        Assert.False(Game.GM.inAirControlControlAllowed);

        // Each setting is applied through the message its control sends. Choosing "Forward" makes
        // the in-air Y axis 1.
        Game.Tap("_SoundManager", "SetSoundVolumeFloat", 0.8f);
        Game.Tap("_MusicManager", "SetMusicVolumeFloat", 0.3f);
        Game.Tap("Gui", "SetSteeringSensitivity", 0.7f);
        Game.Get<UICheckbox>("Balancing").isChecked = true;
        Game.Tap("Gui", "CheckboxBalancing");
        Game.Get<UIPopupList>("YAxis").selection = "Forward";
        Game.Tap("Gui", "BalanceChange");
        Assert.Equal(0.8f, AudioListener.volume, 3);
        Assert.Equal(0.3f, Game.Find("_MusicManager").GetComponent<AudioSource>().volume, 3);
        Assert.Equal(1.7f, InputManager.GetInstance().steeringSensitivity, 3);
        Assert.True(Game.GM.inAirControlControlAllowed);
        Assert.Equal(1, Game.GM.inAirYAxis);

        // The values read back are in stored form: volume 0.8 as 80 and music 0.3 as 30.
        PlayerPrefs.FilePath = PlayerPrefs.FilePath;
        Assert.Equal(80, PlayerPrefs.GetInt("VOLUME"));
        Assert.Equal(30, PlayerPrefs.GetInt("MUSIC_VOLUME"));
        Assert.Equal(1.7f, PlayerPrefs.GetFloat("steeringSensitivity"), 3);
        Assert.Equal(1, PlayerPrefs.GetInt("IN_AIR_CONTROL"));
        Assert.Equal(1, PlayerPrefs.GetInt("Y-AXIS"));

        // Leaving the options brings one car back.
        Game.Tap("Gui", "LeaveOptionsMenu");
        Assert.Equal(1, DemoCars);
    }

    [Fact]
    public void Job02_Options_UncheckingBalancingAlsoClearsTheHelp()
    {
        using var game = new Game();
        // Unchecking also writes 0 to IN_AIR_HELP. The default of 1 given to GetInt shows the key
        // was really written.
        Game.Get<UICheckbox>("Balancing").isChecked = false;
        Game.Tap("Gui", "CheckboxBalancing");
        Assert.False(Game.GM.inAirControlControlAllowed);
        Assert.Equal(0, PlayerPrefs.GetInt("IN_AIR_HELP", 1));
    }

    [Fact]
    public void Job03_Help_RemovesTheDemoCarAndBringsOneBack()
    {
        using var game = new Game();
        Game.Tap("Gui", "ShowHelpMenu");
        Assert.Equal(0, DemoCars);
        Game.Tap("Gui", "LeaveHelpMenu");
        Assert.Equal(1, DemoCars);
    }

    /// <summary>
    /// Opens the cup menu and picks the first track, which leads to car selection.
    /// </summary>
    static void OpenCarSelection()
    {
        Game.Tap("Gui", "ShowCupSelectionMenu");
        Game.Tap("Gui", "ButtonTrack1");
    }

    /// <summary>
    /// Counts the star sprites that are switched on for that rating.
    /// </summary>
    static int Stars(string rating) => Game.Get<RatingManager>("Rating" + rating).sprites.Count(s => s.enabled);

    [Fact]
    public void Job04_CarSelection_ShowsEachCarWithItsStatusAndRatings()
    {
        // With 5000 cash, car 0 is unlocked, shows its race button, and the menu shows "Cash:
        // $5,000".
        using var game = new Game(prefs: () => PlayerPrefs.SetInt("CASH", 5000));
        OpenCarSelection();
        Assert.True(Game.Find("Car Selection Menu").activeInHierarchy);
        Assert.Equal("Monster 1", Game.Text("CarName"));
        Assert.Equal("Monster Trucks", Game.Text("CarCategory"));
        Assert.Equal("Cash: $5,000", Game.Text("CarMenuCash"));
        Assert.True(Game.Find("RaceButton").activeInHierarchy);
        Assert.False(Game.Get<UISlicedSprite>("CarLockedStamp").enabled);
        // Car 0 has the lowest stats but for steering, which is in the middle of its range.
        Assert.Equal(1, Stars("HighSpeed"));
        Assert.Equal(1, Stars("Weight"));

        // The next car is locked, so it shows its price, the locked stamp and a buy button in
        // place of the race button, and plays sound 12.
        Game.Tap("Gui", "NextCar");
        Assert.Equal("Monster 2", Game.Text("CarName"));
        Assert.Equal("Cost: $35,000", Game.Text("CarPrice"));
        Assert.True(Game.Find("BuyButton").activeInHierarchy);
        Assert.False(GameObject.Find("RaceButton"));
        Assert.True(Game.Get<UISlicedSprite>("CarLockedStamp").enabled);
        Assert.Equal(1, Game.Plays(12));

        Game.Tap("Gui", "PreviousCar");
        Assert.Equal("Monster 1", Game.Text("CarName"));
        // Categories cycle from Monster Trucks to Rat Buggies, reach Busses after three toggles
        // and return after four. Busses selects car 25 and shows the bonus cars with no buy
        // button. Returning selects car 0 and saves it.
        Game.Tap("Gui", "ToggleCarCategory");
        Assert.Equal("Rat Buggies", Game.Text("CarCategory"));
        Assert.Equal("Buggy 1", Game.Text("CarName"));
        Game.Tap("Gui", "ToggleCarCategory");
        Game.Tap("Gui", "ToggleCarCategory");
        Assert.Equal("Busses", Game.Text("CarCategory"));
        Assert.Equal(25, Game.GM.selectedCar);
        Assert.True(Game.Find("BonusCars").activeInHierarchy);
        Assert.False(GameObject.Find("BuyButton"));
        Game.Tap("Gui", "ToggleCarCategory");
        Assert.Equal("Monster Trucks", Game.Text("CarCategory"));
        Assert.Equal(0, PlayerPrefs.GetInt("SELECTED_CAR"));
    }

    [Fact]
    public void Job05_BuyCar_UnlocksWithEnoughCashElseBlinks()
    {
        using var game = new Game(prefs: () => PlayerPrefs.SetInt("CASH", 50000));
        OpenCarSelection();
        Game.Tap("Gui", "NextCar");
        // Buying car 1 for 35,000 out of 50,000 leaves 15,000. The unlock flag and the cash are
        // saved, and the race button appears.
        Game.Tap("Gui", "CarSelectionBuyButton");
        Assert.Equal(15000, Game.GM.playerCash);
        Assert.Equal(1, Game.GM.carUnlockStatus[1]);
        Assert.StartsWith("1,1,0", PlayerPrefs.GetString("CAR_UNLOCK"));
        Assert.Equal(15000, PlayerPrefs.GetInt("CASH"));
        Assert.True(Game.Find("RaceButton").activeInHierarchy);

        // Car 2 costs more than 15,000. Buying it plays sound 10 and shows NotEnoughMoney, which
        // is gone 1.7 s after the tap, and nothing else changes.
        Game.Tap("Gui", "NextCar");
        int before = Game.Plays(10);
        Game.Tap("Gui", "CarSelectionBuyButton", null, 0.5f);
        Assert.Equal(before + 1, Game.Plays(10));
        Assert.True(Game.Find("NotEnoughMoney").activeInHierarchy);
        Game.Wait(1.2f);
        Assert.False(GameObject.Find("NotEnoughMoney"));
        Assert.Equal(0, Game.GM.carUnlockStatus[2]);
        Assert.Equal(15000, Game.GM.playerCash);
    }

    [Fact]
    public void Job06_CupSelection_ShowsCupsTracksTimesHooksAndPrices()
    {
        // Only track 0 of cup 0 has a win and a best lap.
        using var game = new Game(prefs: () => PlayerPrefs.SetString("TRACKDATA",
            "Cup_0_unlocked:1\nCup_0_track_0_unlocked:1\nCup_0_track_0_won:1\nCup_0_track_0_bestLapTime:83.456\n"));
        Game.Tap("Gui", "ShowCupSelectionMenu");
        Assert.Equal("Bronze Cup", Game.Text("CupName"));
        Assert.Equal("Your cash balance: $0", Game.Text("CupCash"));
        Assert.Equal("Dust Bowl 1", Game.Text("TrackName1"));
        // A best lap of 83.456 shows as "83:46", rounded to hundredths. A track without a time
        // shows "0:00".
        Assert.Equal("83:46", Game.Text("BestTime1"));
        Assert.Equal("0:00", Game.Text("BestTime2"));
        Assert.True(Game.Get<UISlicedSprite>("WonHook1").enabled);
        Assert.False(Game.Get<UISlicedSprite>("WonHook2").enabled);
        // An unlocked track's button reads "Race", and a locked one shows its price.
        Assert.Equal("Race", Game.Text("TrackButton1"));
        Assert.Equal("$40,000", Game.Text("TrackButton5"));
        Assert.False(Game.Get<UISlicedSprite>("CupLockedStamp").enabled);

        // The Silver Cup is locked, so it shows the stamp and the hint and hides the track names.
        Game.Tap("Gui", "NextCup");
        Assert.Equal("Silver Cup", Game.Text("CupName"));
        Assert.True(Game.Get<UISlicedSprite>("CupLockedStamp").enabled);
        Assert.True(Game.Get<UILabel>("WinPreviousCup").enabled);
        Assert.False(Game.Get<UILabel>("TrackName1").enabled);
        // PreviousCup stops at the first cup: two steps back from Silver still show Bronze, and
        // index 0 is saved.
        Game.Tap("Gui", "PreviousCup");
        Game.Tap("Gui", "PreviousCup");
        Assert.Equal("Bronze Cup", Game.Text("CupName"));
        Assert.Equal(0, PlayerPrefs.GetInt("SELECTED_CUP"));
    }

    [Fact]
    public void Job07_Tracks_RaceBuyOrRefuseAndUnlockTheNextCup()
    {
        using var game = new Game(prefs: () => PlayerPrefs.SetInt("CASH", 15000));
        Game.Tap("Gui", "ShowCupSelectionMenu");
        // Track 3 costs more than 15,000, so the tap plays the refusal sound and the track stays
        // locked.
        Game.Tap("Gui", "ButtonTrack3");
        Assert.Equal(1, Game.Plays(10));
        Assert.False(Game.GM.trackDatabase.cupRaces[0].cupTracks[2].unlocked);

        // Track 2 costs 10,000, leaving 5,000. Its button turns to "Race" and the unlock is saved.
        Game.Tap("Gui", "ButtonTrack2");
        Assert.Equal(5000, Game.GM.playerCash);
        Assert.Equal("Race", Game.Text("TrackButton2"));
        Assert.Contains("Cup_0_track_1_unlocked:1", PlayerPrefs.GetString("TRACKDATA"));

        // With every track of cup 0 won, redrawing Bronze through PreviousCup shows the unlock
        // button. Tapping it moves to Silver, saves the unlock and hides the button.
        foreach (Track t in Game.GM.trackDatabase.cupRaces[0].cupTracks) t.unlocked = t.won = true;
        Game.Tap("Gui", "PreviousCup");
        Assert.True(Game.Find("UnlockNextCupButton").active);
        Game.Tap("Gui", "UnlockNextCupButton");
        Assert.Equal("Silver Cup", Game.Text("CupName"));
        Assert.True(Game.GM.trackDatabase.cupRaces[1].unlocked);
        Assert.Contains("Cup_1_unlocked:1", PlayerPrefs.GetString("TRACKDATA"));
        Assert.False(Game.Find("UnlockNextCupButton").active);

        Game.Tap("Gui", "PreviousCup");
        // Picking an unlocked track opens car selection and closes the cup menu. GetSelectedRace
        // gives 1 for the second track, and the back-to-cups button is shown.
        Game.Tap("Gui", "ButtonTrack2");
        Assert.True(Game.Find("Car Selection Menu").activeInHierarchy);
        Assert.False(GameObject.Find("Cup Selection Menu"));
        Assert.Equal(1, Game.Gui.GetSelectedRace());
        Assert.True(Game.Find("CarBackToCups").activeInHierarchy);
        // Each back button returns to a menu that shows one demo car. Taken in a row, the count
        // stays at 1 after every one.
        foreach (string back in new[] { "CarMenuBackButton", "CupMenuBackButton", "FreedriveLockedBackButton" })
        {
            Game.Tap("Gui", back);
            Assert.Equal(1, DemoCars);
        }
    }
}
