// Jobs 8 to 15: cup races, laps, ranking, the finish, cash, the AI drivers, free drive and pause.
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives whole cup races and a free drive through the game harness, and checks what each stage
/// leaves behind: the countdown and grid, checkpoint order and lap counting, ranking, the
/// end-of-race payout and save, crash and airtime cash, the AI drivers, and pausing. Each test
/// builds a fresh Game in a using block, so scene, prefs and cash start over for every test. Most
/// tests call StartCupRace first. They then move the race on by passing waypoints, waiting
/// simulated seconds or tapping named handlers, so the order of these calls is the order in which
/// the race sees events. Cars reads the active car list, which the ranking keeps sorted.
/// </summary>
public class RaceTests
{
    /// <summary>
    /// Looks up a track waypoint by its scene object name, such as "Waypoint 0 - Start".
    /// </summary>
    static Waypoint Wp(string name) => Game.Get<Waypoint>(name);
    /// <summary>
    /// Each read copies the current active car list. Its order follows lap points from highest
    /// down, so index 0 holds the leader.
    /// </summary>
    static Car[] Cars => Game.GM.activeCars.Cast<Car>().ToArray();

    [Fact]
    public void Job08_CupRaceStart_LoadsTheTrackFillsTheGridAndCountsDown()
    {
        using var game = new Game();
        // The countdown is still running at this point: the first countdown sprite is shown and
        // sound 0 has played once.
        Game.StartCupRace(1, 4.2f);
        Assert.Equal(RaceStatus.COUNTDOWN, Game.GM.raceStatus);
        Assert.True(Game.Get<UISlicedSprite>("Countdown3").enabled);
        Assert.Equal(1, Game.Plays(0));
        // Three simulated seconds carry the countdown through to the start, and by then sounds 0
        // to 3 have each played exactly once.
        Game.Wait(3f);
        Assert.Equal(RaceStatus.STARTED, Game.GM.raceStatus);
        Assert.Equal(new[] { 1, 1, 1, 1 }, Enumerable.Range(0, 4).Select(Game.Plays));

        // The grid holds ten cars, the player plus nine others.
        Assert.Equal(10, GameObject.FindGameObjectsWithTag("Car").Length);
        Car player = Game.Get<Car>("Player");
        Assert.Same(player, Game.GM.playerCarScript);
        // In the default grid slot the player sits at (-2, 2, 0.5); the last-slot setting in the
        // service tests moves it to (2, 2, -20.5).
        Assert.Equal(new Vector3(-2, 2, 0.5f), player.transform.position);
        Assert.True(player.raceStarted && player.inputEnabled && player.GetManualInput());
        // The waypoints form a closed loop, with Waypoint 8 leading back to the start. Checkpoints
        // run from the start through Waypoint 2 to Waypoint 6 and back, which gives four
        // checkpoint poles.
        Waypoint start = Wp("Waypoint 0 - Start");
        Assert.True(start.startWaypoint);
        Assert.Equal("Waypoint 1", start.nextWaypoint.name);
        Assert.Equal("Waypoint 2", start.nextCheckpoint.name);
        Assert.Same(start, Wp("Waypoint 8").nextWaypoint);
        Assert.Same(start, Wp("Waypoint 6").nextCheckpoint);
        Assert.Equal(4, GameObject.FindGameObjectsWithTag("Checkpoint Pole").Length);
        // One lap is driven by default, so the HUD reads "Lap 1/1", with rank and race cash
        // starting at 1st and $0.
        Assert.Equal("Lap 1/1", Game.Text("Laps"));
        Assert.Equal("1st", Game.Text("Rank"));
        Assert.Equal("$0", Game.Text("GameCash"));
        Assert.True(Game.Find("Game Menu").activeInHierarchy);
    }

    [Fact]
    public void Job09_CheckpointsAndLaps_MoveTheMarkersCountTheLapAndPayTheRecord()
    {
        using var game = new Game();
        Car player = Game.StartCupRace();
        // Two laps, so that crossing the start once counts a lap without finishing the race.
        Game.GM.lapsToDrive = 2;
        // Waypoint 4 is a checkpoint but not the expected one before the first start crossing, so
        // it shows the wrong-checkpoint message and plays sound 4 once.
        Game.Pass("Waypoint 4");
        Assert.Equal("Wrong Checkpoint!", Game.Text("Message"));
        Assert.Equal(1, Game.Plays(4));
        // Crossing the start makes Waypoint 2 the target. The arrow floats 2.6 above it and the
        // blink plane sits 1.4 below it.
        Game.Pass("Waypoint 0 - Start");
        Vector3 wp2 = Game.Find("Waypoint 2").transform.position;
        Assert.Equal(wp2 + new Vector3(0, 2.6f, 0), Game.Find("CheckpointArrow").transform.position);
        Assert.Equal(wp2 - new Vector3(0, 1.4f, 0), Game.Find("CheckpointBlinkPlane").transform.position);
        Assert.Equal("Waypoint 2", player.destinationCheckpoint.name);
        // Waypoint 1 is not a checkpoint, so passing it plays no wrong-checkpoint sound and the
        // count stays at 1.
        Game.Pass("Waypoint 1");
        Assert.Equal(1, Game.Plays(4));
        Game.Pass("Waypoint 2");
        Game.Pass("Waypoint 4");
        Game.Pass("Waypoint 6");
        // After the start and Waypoints 2, 4 and 6 the lap is not yet counted; lapWaypoint reads
        // 3, one for each checkpoint passed since the start.
        Assert.Equal(0, player.lap);
        Assert.Equal(3, player.lapWaypoint);
        // Closing the loop counts lap 1 of 2. Because it is the first timed lap it is a record: it
        // is stored on cup 0 track 0, saved into TRACKDATA in the game's float text form, and pays
        // 3000 best-lap cash.
        Game.Pass("Waypoint 0 - Start");
        Assert.Equal(1, player.lap);
        Assert.False(player.raceFinished);
        Assert.StartsWith("New lap record: ", Game.Text("Message"));
        float record = (float)player.lapTimes[0];
        Assert.Equal(record, Game.GM.trackDatabase.cupRaces[0].cupTracks[0].bestLapTime);
        Assert.Contains("Cup_0_track_0_bestLapTime:" + Game.GM.ConvertFloat2String(record), PlayerPrefs.GetString("TRACKDATA"));
        Assert.Equal(3000, HUDCashManager.GetInstance().GetBestLapCash());
        Assert.Equal("Lap 2/2", Game.Text("Laps"));
    }

    [Fact]
    public void Job10_Ranking_OrdersByLapPointsAndMarksTheLeadingAICars()
    {
        using var game = new Game();
        Car player = Game.StartCupRace();
        // After the start and Waypoint 2 the player ranks 1st.
        Game.Pass("Waypoint 0 - Start");
        Game.Pass("Waypoint 2");
        Assert.Equal(1, player.ranking);
        Assert.Equal("1st", Game.Text("Rank"));
        Car[] cars = Cars;
        // The active list is already sorted, so ordering it by lapPointsCompare descending changes
        // nothing.
        Assert.Equal(cars.OrderByDescending(c => c.lapPointsCompare).Select(c => c.lapPointsCompare), cars.Select(c => c.lapPointsCompare));
        // With the player leading, ranking marker 0 is parked at y -300, while markers 1 and 2
        // hover 1.5 above the cars in slots 1 and 2.
        Assert.Equal(-300, Game.GM.rankingNumbers[0].transform.position.y);
        Assert.Equal(cars[1].transform.position + new Vector3(0, 1.5f, 0), Game.GM.rankingNumbers[1].transform.position);
        Assert.Equal(cars[2].transform.position + new Vector3(0, 1.5f, 0), Game.GM.rankingNumbers[2].transform.position);
    }

    [Fact]
    public void Ranking_EverySlotsCarHoldsThatSlotsRank()
    {
        using var game = new Game();
        Game.StartCupRace();
        Car[] cars = Cars;
        // Finished cars are ranked by the points forced here, 5000 down to 4100 for slot 9, which
        // keeps the current order.
        for (int i = 0; i < cars.Length; i++)
        {
            cars[i].raceFinished = true;
            cars[i].lapPointsCompare = 5000 - i * 100;
        }
        // Half a second lets the ranking pass run, after which each car holds its slot number plus
        // one, from 1 to 10.
        Game.Wait(0.5f);
        Assert.Equal(Enumerable.Range(1, 10), Cars.Select(c => c.ranking));
    }

    [Fact]
    public void Job11_RaceEnd_PaysSavesShowsThePanelStopsTheCarAndCleansUp()
    {
        // Starting with 1000 saved cash shows that winnings are added to the saved cash rather
        // than replacing it.
        using var game = new Game(prefs: () => PlayerPrefs.SetInt("CASH", 1000));
        Car player = Game.StartCupRace();
        // A touch held at (1000, 10) for the whole lap checks that the finish still leaves
        // motorInput at 0.
        Input.touches = new[] { new Touch(new Vector2(1000, 10), TouchPhase.Stationary) };
        Game.DriveLap();
        Assert.True(player.raceFinished);
        Assert.Equal(RaceStatus.FINISHED, Game.GM.raceStatus);
        Assert.Equal("Race Over - You Won!", Game.Text("RaceOverHeadline"));
        Assert.StartsWith("Gold cash for place 1:", Game.Text("RaceOverLeft"));
        // First place pays 24,000 plus the 3,000 record-lap bonus, with zeros in the other two
        // lines, for a total of 27,000. Added to the starting 1000 this gives 28,000, which is
        // also saved to CASH.
        Assert.Equal("$24,000\n$0\n$3,000\n$0\n\n$27,000\n", Game.Text("RaceOverRight"));
        Assert.Equal("You have beaten this track!", Game.Text("RaceOverUnlock"));
        Assert.Equal(28000, Game.GM.playerCash);
        Assert.Equal(28000, PlayerPrefs.GetInt("CASH"));
        Assert.Contains("Cup_0_track_0_won:1", PlayerPrefs.GetString("TRACKDATA"));
        // Sound 14 plays once at the finish, and the flag sprite appears within the next second.
        Assert.Equal(1, Game.Plays(14));
        Game.Wait(1f);
        Assert.True(Game.Get<UISlicedSprite>("RaceOverFlag").enabled);
        // The finished car keeps its AI component enabled but with aiEnabled false and manual
        // input off, so it neither drives itself nor takes input.
        AI ai = player.GetComponent<AI>();
        Assert.True(ai.enabled);
        Assert.False(ai.aiEnabled);
        Assert.False(player.GetManualInput());
        Assert.Equal(0, player.motorInput);

        // The race-over button returns to the cup menu, removes every car and waypoint, and
        // triggers the fullscreen ad call.
        Game.Tap("Gui", "ButtonRaceOver", null, 3f);
        Assert.Equal(RaceStatus.MENU, Game.GM.raceStatus);
        Assert.Empty(GameObject.FindGameObjectsWithTag("Car"));
        Assert.Empty(GameObject.FindGameObjectsWithTag("Waypoint"));
        Assert.True(Game.Find("Cup Selection Menu").activeInHierarchy);
        Assert.False(Game.Find("Game Menu").activeInHierarchy);
        Assert.True(Game.Logged("RevMob.ShowFullscreen"));
    }

    [Fact]
    public void RaceEnd_ASecondRaceStartsAtZeroAndPaysOnlyItsOwnCash()
    {
        using var game = new Game();
        Game.StartCupRace();
        Game.DriveLap();
        // The first race pays 27,000: 24,000 for the win plus 3,000 for the record lap.
        Assert.Equal(27000, Game.GM.playerCash);
        Game.Tap("Gui", "ButtonRaceOver", null, 3f);
        Game.StartCupRace();
        // The race cash display restarts at $0 for the new race.
        Assert.Equal("$0", Game.Text("GameCash"));
        // This lap sets no record, so no best-lap bonus is paid: 27,000 + 24,000 = 51,000.
        Game.DriveLap(1f);
        Assert.Contains("0x best lap time:", Game.Text("RaceOverLeft"));
        Assert.Equal("$24,000\n$0\n$0\n$0\n\n$24,000\n", Game.Text("RaceOverRight"));
        Assert.Equal(51000, Game.GM.playerCash);
    }

    /// <summary>
    /// Puts the player behind a given number of AI cars. That many non-player cars are marked
    /// finished with 90000 lap points, the half-second wait lets the ranking place them ahead, and
    /// then the player drives the lap. For example, carsAhead 1 gives place 2.
    /// </summary>
    static void FinishBehind(int carsAhead)
    {
        Car[] ai = Cars.Where(c => !c.GetManualInput()).Take(carsAhead).ToArray();
        foreach (Car c in ai) { c.raceFinished = true; c.lapPointsCompare = 90000; }
        Game.Wait(0.5f);
        Game.DriveLap();
    }

    [Fact]
    public void RaceEnd_PaysByRankDownToTheCupsLastWinningPlace()
    {
        using (var game = new Game())
        {
            Game.StartCupRace();
            // Place 2 pays silver, 16,000, plus the 3,000 record lap, for 19,000.
            FinishBehind(1);
            Assert.Equal("Race Over - Place 2", Game.Text("RaceOverHeadline"));
            Assert.StartsWith("Silver cash for place 2:", Game.Text("RaceOverLeft"));
            Assert.Equal(16000 + 3000, Game.GM.playerCash);
        }
        using (var game = new Game())
        {
            Game.StartCupRace();
            // Four cars ahead puts the player 5th, inside the unpaid 4-10 band. Only the 3,000
            // record is paid, sound 6 plays once, and the track is not marked won.
            FinishBehind(4);
            Assert.StartsWith("No cash for rank 4-10:", Game.Text("RaceOverLeft"));
            Assert.Equal(3000, Game.GM.playerCash);
            Assert.Equal(1, Game.Plays(6));
            Assert.Equal("", Game.Text("RaceOverUnlock"));
            Assert.False(Game.GM.trackDatabase.cupRaces[0].cupTracks[0].won);
        }
    }

    [Fact]
    public void RaceEnd_TheLastTrackAndTheFourthCupUnlockTheBusses()
    {
        using var game = new Game(prefs: () => PlayerPrefs.SetInt("SELECTED_CUP", 4));
        TrackDatabase db = Game.GM.trackDatabase;
        // Every cup and track is unlocked and won except cup 4's track 4, so finishing that one
        // track completes the set.
        foreach (Cup cup in db.cupRaces) { cup.unlocked = true; foreach (Track t in cup.cupTracks) t.unlocked = t.won = true; }
        db.cupRaces[4].cupTracks[4].won = false;
        Game.StartCupRace(5);
        Game.DriveLap();
        // Winning the last track sets unlock entries 25 and 26, the last two of the 27, and saves
        // them at the end of CAR_UNLOCK.
        Assert.Equal("All Tracks unlocked - Bonus Cars unlocked: 2 Busses", Game.Text("RaceOverUnlock"));
        Assert.Equal(1, Game.GM.carUnlockStatus[25]);
        Assert.Equal(1, Game.GM.carUnlockStatus[26]);
        Assert.EndsWith(",1,1", PlayerPrefs.GetString("CAR_UNLOCK"));
    }

    [Fact]
    public void Job12_CrashCashAndAirtimeCash_ArePaidUntilTheOthersFinish()
    {
        using var game = new Game();
        Car player = Game.StartCupRace();
        Car other = Cars.First(c => c != player);
        // A hit against another car at relative speed 10 pays 650 crash cash and shows it.
        Game.Tap("Player", "OnCollisionEnter", new Collision { gameObject = other.gameObject, relativeVelocity = new Vector3(10, 0, 0) }, 0.1f);
        Assert.Equal(650, HUDCashManager.GetInstance().GetCrashCash());
        Assert.Equal("$650 Crash Cash!", Game.Text("CrashCash"));

        Vector3 grid = player.transform.position;
        // Lifting the car 50 units for 1.5 seconds sets allWheelsAirtime. Putting it back on the
        // grid ends the jump and pays airtime cash, which is checked only within the range 1300 to
        // 1950.
        player.transform.position = grid + new Vector3(0, 50, 0);
        Game.Wait(1.5f);
        Assert.True(player.allWheelsAirtime);
        player.transform.position = grid;
        Game.Wait(0.1f);
        int airtimeCash = HUDCashManager.GetInstance().GetAirtimeCash();
        Assert.InRange(airtimeCash, 1300, 1950);
        Assert.EndsWith("sec. Airtime!", Game.Text("Message"));
        Assert.Equal(650 + airtimeCash, HUDCashManager.GetInstance().GetCash());

        // Once every other car has finished and the finish check has run, crashes and airtime earn
        // nothing and only show refusal messages, so the total stays at 650 plus the first
        // airtime.
        foreach (Car c in Cars.Where(c => c != player)) c.raceFinished = true;
        Game.GM.CheckAllAICarsFinished();
        Game.Tap("Player", "OnCollisionEnter", new Collision { gameObject = other.gameObject, relativeVelocity = new Vector3(10, 0, 0) }, 1.2f);
        Assert.StartsWith("No crash cash awarded", Game.Text("Message"));
        player.transform.position = grid + new Vector3(0, 50, 0);
        Game.Wait(1f);
        player.transform.position = grid;
        Game.Wait(0.1f);
        Assert.Equal("No airtime, other drivers finished.", Game.Text("Message"));
        Assert.Equal(650 + airtimeCash, HUDCashManager.GetInstance().GetCash());
    }

    [Fact]
    public void Job13_AIDrivers_SteerHoldTheSpeedLimitAndAreReset()
    {
        using var game = new Game();
        Car player = Game.StartCupRace(1, 4f);
        Car[] ais = Cars.Where(c => c != player).ToArray();
        Vector3[] grid = ais.Select(c => c.transform.position).ToArray();
        // 3.3 seconds after the start call the countdown is over, the AI is driving, and each AI
        // car is still within 1 unit of its grid spot.
        Game.Wait(3.3f);
        Assert.Equal(RaceStatus.STARTED, Game.GM.raceStatus);
        for (int i = 0; i < ais.Length; i++)
        {
            Assert.True(ais[i].GetComponent<AI>().aiEnabled);
            Assert.InRange(Vector3.Distance(grid[i], ais[i].transform.position), 0f, 1f);
            Vector3 point = ais[i].transform.InverseTransformPoint(ais[i].destinationPoint);
            // Steering is the angle to the destination point, measured in the car's own frame,
            // divided by maxSteeringAngle and clamped to -1..1. With a 30 degree maximum, a point
            // 15 degrees to the right gives 0.5 and a point 45 degrees to the right gives 1.
            Assert.Equal(Mathf.Clamp(Mathf.Atan2(point.x, point.z) * Mathf.Rad2Deg / ais[i].maxSteeringAngle, -1, 1), ais[i].steeringInput, 2);
        }
        Car ai = ais[0];

        // The AI compares speed with speedLimiter times aiSpeedModifier: 1 below that limit gives
        // full throttle, and 1 above gives none.
        float limit = ai.speedLimiter * ai.aiSpeedModifier;
        ai.rigidbody.velocity = ai.transform.forward * (limit - 1);
        Game.Wait(0.04f);
        Assert.Equal(1f, ai.motorInput);
        ai.rigidbody.velocity = ai.transform.forward * (limit + 1);
        Game.Wait(0.04f);
        Assert.Equal(0f, ai.motorInput);

        // A car that stays put is reset. It is still at (30, 2, 30) after 3 seconds but has been
        // moved onto its lastDestination waypoint by 4.5 seconds.
        ai.transform.position = new Vector3(30, 2, 30);
        Game.Wait(3f);
        Assert.Equal(new Vector3(30, 2, 30), ai.transform.position);
        Game.Wait(1.5f);
        Assert.Equal(ai.lastDestination.transform.position, ai.transform.position);
    }

    [Fact]
    public void Job14_FreeDrive_IsLockedUntilBoughtThenDrivesAndCreditsItsCash()
    {
        // 600,000 cash is enough to pay for the unlock, so the lock shown here comes only from the
        // cup check.
        using var game = new Game(prefs: () => PlayerPrefs.SetInt("CASH", 600000));
        Game.Tap("Gui", "StartFreedrive");
        Assert.StartsWith("[ff3300]Free Driving is locked.", Game.Text("FreedriveLocked"));
        Assert.Equal("Silver Cup unlocked: [ff3300]No", Game.Text("FreedriveSilverCup"));
        Assert.Equal("Cash balance: [00ff33]$600,000 ", Game.Text("FreedriveCash"));
        // The unlock button stays hidden until cup 1 is unlocked.
        Assert.False(Game.Find("UnlockFreedriveButton").active);

        Game.GM.trackDatabase.cupRaces[1].unlocked = true;
        Game.Tap("Gui", "StartFreedrive");
        Assert.True(Game.Find("UnlockFreedriveButton").active);
        // Unlocking costs 500,000, leaving 100,000, and sets FREEDRIVE_UNLOCKED to 1.
        Game.Tap("Gui", "UnlockFreedrive");
        Assert.Equal(100000, Game.GM.playerCash);
        Assert.Equal(1, PlayerPrefs.GetInt("FREEDRIVE_UNLOCKED"));

        Game.Tap("Gui", "StartFreedrive");
        Assert.True(Game.Find("Car Selection Menu").activeInHierarchy);
        // Free drive places only the player car, at the Respawn point, with the nine waypoints but
        // no checkpoint poles.
        Game.Tap("Gui", "CarSelectionRaceButton", null, 3f);
        Assert.Equal(RaceMode.FREEDRIVE, Game.GM.raceMode);
        Assert.Equal(RaceStatus.STARTED, Game.GM.raceStatus);
        GameObject[] cars = GameObject.FindGameObjectsWithTag("Car");
        Assert.Equal("Player", Assert.Single(cars).name);
        Assert.Equal(Game.Find("Respawn").transform.position, cars[0].transform.position);
        Assert.Equal(9, GameObject.FindGameObjectsWithTag("Waypoint").Length);
        Assert.Empty(GameObject.FindGameObjectsWithTag("Checkpoint Pole"));

        // On abort the 5,000 earned in free drive is credited, 100,000 + 5,000 = 105,000. The
        // player car is removed and the menu demo car is back as the one child of its rotator.
        HUDCashManager.GetInstance().AddCash(5000);
        Game.Tap("Gui", "GameAbortGame", null, 4f);
        Assert.Equal("Total Freedrive Cash: $5,000", Game.Text("Message"));
        Assert.Equal(105000, Game.GM.playerCash);
        Assert.Null(GameObject.Find("Player"));
        Assert.Equal(1, Game.Find("Demo Car Rotate").transform.childCount);
    }

    [Fact]
    public void Job15_Pause_ByThePauseAreaOrTheMenuAndResumeOrAbort()
    {
        using var game = new Game();
        Game.StartCupRace();
        Assert.True(HUDControlsManager.GetInstance().isEnabledForClicking);
        // A press at (512, 680) falls in the pause area. It sets time scale 0, pauses audio, shows
        // the pause menu, and keeps game time frozen across a one-second wait.
        Input.mousePosition = new Vector3(512, 680, 0);
        Input.Press("Fire1");
        Game.Wait(0.02f);
        Input.Release("Fire1");
        Assert.Equal(RaceStatus.PAUSED, Game.GM.raceStatus);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(AudioListener.pause);
        Assert.True(Game.Find("Pause Menu").activeInHierarchy);
        float lapTime = Time.time;
        Game.Wait(1f);
        Assert.Equal(lapTime, Time.time);

        // Unpausing restores STARTED and time scale 1.
        Game.Tap("Gui", "GameUnpause");
        Assert.Equal(RaceStatus.STARTED, Game.GM.raceStatus);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Game.Find("Pause Menu").activeInHierarchy);

        // Pausing from the menu button and then aborting goes to the main menu, restores time
        // scale 1, removes the cars and turns off HUD clicking.
        Game.Tap("Gui", "GamePauseMenu");
        Assert.Equal(RaceStatus.PAUSED, Game.GM.raceStatus);
        Game.Tap("Gui", "GameAbortGame", null, 3f);
        Assert.Equal(RaceStatus.MENU, Game.GM.raceStatus);
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(GameObject.FindGameObjectsWithTag("Car"));
        Assert.True(Game.Find("Main Menu").activeInHierarchy);
        Assert.False(HUDControlsManager.GetInstance().isEnabledForClicking);
    }
}
