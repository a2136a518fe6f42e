// The rules that the jobs rest on: the saved progress text, the car unlock list, car statistics
// and ratings, time texts, lap records and waypoint data.
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Checks the rules beneath the race and menu flows. These cover how saved progress text and the
/// car unlock list are parsed and written, car stat ranges and star ratings, time text formats and
/// chase camera heights, when a lap counts as a record, and how a waypoint's data text is read and
/// written back. Each test starts a fresh Game, some with prefs seeded before startup.
/// </summary>
public class RuleTests
{
    [Fact]
    public void Progress_MissingLinesLockTracksAndBadTimesBecomeNoTime()
    {
        // Only cup 0 and track 1 have unlock lines, and missing lines leave items locked. Won
        // counts the value 1, so 2 reads as not won. Lap times of 0, NaN and 123456 fall back to
        // 1000000, meaning no time, while "12,5" reads as 12.5 and 99999 is kept.
        using var game = new Game(prefs: () => PlayerPrefs.SetString("TRACKDATA", string.Join("\n",
            "Cup_0_unlocked:1", "Cup_0_track_1_unlocked:1", "Cup_0_track_1_won:2",
            "Cup_0_track_0_bestLapTime:0", "Cup_0_track_1_bestLapTime:NaN", "Cup_0_track_2_bestLapTime:123456",
            "Cup_0_track_3_bestLapTime:12,5", "Cup_0_track_4_bestLapTime:99999")));
        TrackDatabase db = Game.GM.trackDatabase;
        Track[] tracks = db.cupRaces[0].cupTracks;
        Assert.False(tracks[0].unlocked);
        Assert.True(tracks[1].unlocked);
        Assert.False(tracks[1].won);
        Assert.Equal(new[] { 1000000f, 1000000f, 1000000f, 12.5f, 99999f }, tracks.Select(t => t.bestLapTime));
        Assert.True(db.cupRaces[0].unlocked);
        Assert.False(db.cupRaces[1].unlocked);
        // A missing cup line is logged as an error rather than thrown.
        Assert.Contains(Debug.Lines, l => l == "ERROR: string not found in array: Cup_1_unlocked:");
    }

    [Fact]
    public void CarUnlocks_ShortListsKeepTheDefaultsLongOnesAreCutAndNoneIsWritten()
    {
        // A short list sets only its own entries and leaves the rest at their defaults, and a
        // 30-entry list is cut to 27. With no saved list, the default of 1 followed by 26 zeros is
        // written.
        using (var game = new Game(prefs: () => PlayerPrefs.SetString("CAR_UNLOCK", "1,1")))
            Assert.Equal(new[] { 1, 1, 0 }, Game.GM.carUnlockStatus.Take(3));
        using (var game = new Game(prefs: () => PlayerPrefs.SetString("CAR_UNLOCK", string.Join(",", Enumerable.Repeat("1", 30)))))
            Assert.Equal(Enumerable.Repeat(1, 27), Game.GM.carUnlockStatus);
        using (var game = new Game())
        {
            Assert.Equal("1" + string.Concat(Enumerable.Repeat(",0", 26)), PlayerPrefs.GetString("CAR_UNLOCK"));
            // 2 converts to false, matching the won:2 line in the progress test.
            Assert.False(Game.GM.GetBooleanFromInt(2));
        }
    }

    [Fact]
    public void Cars_StatRangesRatingStarsAndTimeTexts()
    {
        using var game = new Game();
        GameManager gm = Game.GM;
        // Top speed ranges from 25 to 51, and weight tops out at 1200 + 26 × 40 = 2240.
        Assert.Equal(new Vector2(25, 51).x, gm.carDataHighspeed.x);
        Assert.Equal(51, gm.carDataHighspeed.y);
        Assert.Equal(new[] { 1200f, 1200f + 26 * 40 }, new[] { gm.carDataWeight.x, gm.carDataWeight.y });
        RatingManager rating = Game.Get<RatingManager>("RatingHighSpeed");
        // Stars fill from the first sprite: above 0.8 gives 5, exactly 0.8 gives 4, 0.41 gives 3
        // and 0.21 gives 2, while 0.2 and even -1 give 1.
        foreach (var (value, stars) in new[] { (0.81f, 5), (0.8f, 4), (0.41f, 3), (0.21f, 2), (0.2f, 1), (-1f, 1) })
        {
            rating.SetPercentage(value);
            Assert.Equal(stars, rating.sprites.Count(s => s.enabled));
            Assert.True(rating.sprites.Take(stars).All(s => s.enabled));
        }
        // Times render as seconds and hundredths, so 83.456 rounds to "83:46" and 7 gives "7:00".
        Assert.Equal("83:46", Game.Gui.GetTimeStringFormatted(83.456f));
        Assert.Equal("7:00", HUDLaptimeManager.GetInstance().GetTimeStringFormatted(7f));
        Assert.Equal(1.7f, gm.GetCameraCarHeight(CarCategory.Heavy_Trucks));
        Assert.Equal(1.8f, gm.GetCameraCarHeight(CarCategory.Busses));
        // An unknown category falls back to height 1 and logs a warning.
        Assert.Equal(1f, gm.GetCameraCarHeight((CarCategory)9));
        Assert.Contains("ERROR: WARNING: Chase cam height unknown!", Debug.Lines);
    }

    [Fact]
    public void Laps_OnlyAFasterLapIsARecord()
    {
        using var game = new Game();
        Car player = Game.StartCupRace();
        Game.GM.lapsToDrive = 3;
        // Lap 1 sets the record. After a five-second wait lap 2 is slower, so the best-lap count
        // stays at 1, and both the track record and the single highscore entry for ladder
        // track_0_0 keep lap 1's time.
        Game.DriveLap();
        Game.Wait(5f);
        foreach (string w in new[] { "Waypoint 2", "Waypoint 4", "Waypoint 6", "Waypoint 0 - Start" }) Game.Pass(w);
        Assert.Equal(2, player.lap);
        Assert.True((float)player.lapTimes[1] > (float)player.lapTimes[0]);
        Assert.Equal(1, HUDCashManager.GetInstance().GetBestLaps());
        Assert.Equal((float)player.lapTimes[0], Game.Gui.GetCurrentTrackRecordTime());
        Assert.Single(Game.Gui.gcTimes.Cast<GameCenterHighscore>(), h => h.ladder == "track_0_0");
    }

    [Fact]
    public void Waypoints_DataTextRoundTripsWithCommasAndExactFlags()
    {
        using var game = new Game();
        var go = new GameObject("W");
        go.AddComponent(typeof(MeshRenderer));
        var w = (Waypoint)go.AddComponent(typeof(Waypoint));
        w.materials = new[] { new Material(), new Material { name = "cp" } };
        // Lower-case "true" does not set startWaypoint, while "True" sets isCheckpoint; decimals
        // written with a comma are read as dots.
        w.SetData("name:Gate#startWaypoint:true#isCheckpoint:True#speedLimit:12,5#waypointNumber:7#driveThroughWidth:0.3#driveThroughCenter:-0,2");
        w.ProcessData();
        Assert.Equal("Gate", go.name);
        Assert.False(w.startWaypoint);
        Assert.True(w.isCheckpoint);
        // A checkpoint takes the second material, which is named cp here.
        Assert.Equal("cp (Instance)", go.renderer.material.name);
        Assert.Equal(12.5f, w.speedLimit);
        Assert.Equal(7, w.waypointNumber);
        Assert.Equal(-0.2f, w.driveThroughCenter);
        // GetData writes its own field order, with capitalised booleans, dot decimals, empty next
        // links and distanceToNext 0.
        Assert.Equal("name:Gate#startWaypoint:False#nextWaypoint:#nextCheckpoint:#speedLimit:12.5#isCheckpoint:True#distanceToNext:0#waypointNumber:7#driveThroughWidth:0.3#driveThroughCenter:-0.2", w.GetData());
    }
}
