// Jobs 19 to 27: music, sounds, store, offers, ads, screenshots, progress, track files, meshes and
// textures.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Checks the game's outside services through their managers: music and sounds, store purchases,
/// offer points, ads, screenshots, progress saving and reset, track files, level meshes and car
/// textures. Store and offer results arrive as events, which Raise fires directly, so each test
/// controls what a service reports and in which order. Some tests set Application.platform to the
/// editor, in which case an asset bundle is read from a file written into the test folder. Each
/// test starts a fresh Game, some with prefs seeded first.
/// </summary>
public class ServiceTests
{
    /// <summary>
    /// Reads the manager's private static event field by reflection and invokes the delegate it
    /// holds with the given arguments. With no subscribers the field is null and nothing runs.
    /// </summary>
    static void Raise(Type manager, string eventName, params object[] args) =>
        ((Delegate)manager.GetField(eventName, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))?.DynamicInvoke(args);

    [Fact]
    public void Job19_Music_PlaysRandomSongsSkipsKeepsVolumeAndDownloads()
    {
        // A saved music volume of 40 gives a source volume of 0.4, and the intro clip plays at
        // startup.
        using var game = new Game(prefs: () => PlayerPrefs.SetInt("MUSIC_VOLUME", 40));
        MusicManager music = MusicManager.GetInstance();
        AudioSource source = music.GetComponent<AudioSource>();
        Assert.Equal("intro", source.clip.name);
        Assert.True(source.isPlaying);
        Assert.Equal(0.4f, source.volume, 3);

        // On the editor platform the bundle comes from the file written here, which lists three
        // clip names; these are added after the intro.
        Application.platform = RuntimePlatform.OSXEditor;
        File.WriteAllText(Path.Combine(game.Folder, "4x4OffroadMusic.unity3d"), "fields_of_metal_full\nmeat_burglar_full\nstinkbug_full\n");
        music.EnabledTrackDownloading = true;
        Game.Tap("_MusicManager", "StartDownload");
        Assert.Equal(new[] { "intro", "fields_of_metal_full", "meat_burglar_full", "stinkbug_full" }, music.downloadedClips.Select(c => c.name));
        // Three picks give three different non-intro songs.
        Assert.Equal(3, Enumerable.Range(0, 3).Select(i => music.PickRandomSong().name).Where(n => n != "intro").Distinct().Count());
        // On Android the download fails and the failure is only logged.
        Application.platform = RuntimePlatform.Android;
        Game.Tap("_MusicManager", "StartDownload");
        Assert.True(Game.Logged("Couldnt load resource http://www.games-host.example/games/4x4Offroad/4x4OffroadMusic.unity3d"));

        // The next-track key stops the current song, and another starts within half a second at
        // the same 0.4 volume.
        Input.Press("Next Music Track");
        Game.Wait(0.02f);
        Input.Release("Next Music Track");
        Assert.False(source.isPlaying);
        Game.Wait(0.5f);
        Assert.True(source.isPlaying);
        Assert.Equal(0.4f, source.volume, 3);
    }

    [Fact]
    public void Job20_Sounds_PlayDelayStopKeepTheVolumeAndPropCollisions()
    {
        // A saved volume of 30 sets the listener to 0.3.
        using var game = new Game(prefs: () => PlayerPrefs.SetInt("VOLUME", 30));
        Assert.Equal(0.3f, AudioListener.volume, 3);
        SoundManager sounds = SoundManager.GetInstance();
        Game.Tap("_SoundManager", "PlaySound", 5, 0.02f);
        Assert.Equal(1, Game.Plays(5));
        Assert.True(sounds.sounds[5].isPlaying);
        Game.Tap("_SoundManager", "StopSound", 5, 0.02f);
        Assert.False(sounds.sounds[5].isPlaying);
        // A sound delayed by 0.9 seconds has not played at 0.8 seconds and has played by 1.0
        // second.
        sounds.StartCoroutine(sounds.PlayDelayedSound(11, 0.9f));
        Game.Wait(0.8f);
        Assert.Equal(0, Game.Plays(11));
        Game.Wait(0.2f);
        Assert.Equal(1, Game.Plays(11));

        // A prop with an audio source and PropCollision plays on a hit at speed 3, at volume 0.7.
        // A second fast hit soon after stays silent, and the slow and fast hits that follow add
        // exactly one more play.
        var prop = new GameObject("Barrel");
        var audio = (AudioSource)prop.AddComponent(typeof(AudioSource));
        prop.AddComponent(typeof(PropCollision));
        Game.Wait(0.1f);
        Game.Tap("Barrel", "OnCollisionEnter", new Collision { relativeVelocity = new Vector3(3, 0, 0) }, 0.1f);
        Assert.Equal(1, audio.PlayCount);
        Assert.Equal(0.7f, audio.volume, 3);
        Game.Tap("Barrel", "OnCollisionEnter", new Collision { relativeVelocity = new Vector3(3, 0, 0) }, 0.3f);
        Assert.Equal(1, audio.PlayCount);
        Game.Tap("Barrel", "OnCollisionEnter", new Collision { relativeVelocity = new Vector3(0.5f, 0, 0) }, 0.4f);
        Game.Tap("Barrel", "OnCollisionEnter", new Collision { relativeVelocity = new Vector3(3, 0, 0) });
        Assert.Equal(2, audio.PlayCount);
    }

    [Fact]
    public void Job21_Store_PurchasesFailHereAndPurchaseEventsCredit()
    {
        using var game = new Game();
        // Each buy attempt ends with the failure message and sound 10, and leaves cash at 0.
        foreach (string buy in new[] { "Buy500k", "Buy2m", "Buy5m", "BuyFreedrive" })
        {
            Game.Get<UILabel>("StoreMessage").text = "";
            Game.Tap("StoreManager", buy, null, 0.1f);
            Assert.Equal("Purchase failed.", Game.Text("StoreMessage"));
        }
        Assert.Equal(4, Game.Plays(10));
        Assert.Equal(0, Game.GM.playerCash);

        // A success event for the 2m product credits 2,000,000 within half a second, saves it to
        // CASH and shows it in the store message.
        Raise(typeof(IABAndroidManager), "purchaseSucceededEvent", "android_4x4_2m", "");
        Game.Wait(0.5f);
        Assert.Equal(2000000, Game.GM.playerCash);
        Assert.Equal(2000000, PlayerPrefs.GetInt("CASH"));
        Assert.Equal("$ 2,000,000 Race Cash received.", Game.Text("StoreMessage"));
        // The freedrive product sets FREEDRIVE_UNLOCKED, and an unknown product changes neither
        // the message nor the cash.
        Raise(typeof(IABAndroidManager), "purchaseSucceededEvent", "android_4x4_freedrive", "");
        Assert.Equal(1, PlayerPrefs.GetInt("FREEDRIVE_UNLOCKED"));
        Assert.Equal("Free Driving unlocked!", Game.Text("StoreMessage"));
        Raise(typeof(IABAndroidManager), "purchaseSucceededEvent", "unknown", "");
        Assert.Equal("Free Driving unlocked!", Game.Text("StoreMessage"));
        // Cancel and signature-failure events only show messages, and cash stays at 2,000,000.
        Raise(typeof(IABAndroidManager), "purchaseCancelledEvent", "android_4x4_5m_d", "");
        Assert.Equal("Purchase cancelled.", Game.Text("StoreMessage"));
        Raise(typeof(IABAndroidManager), "purchaseSignatureVerificationFailedEvent", new Hashtable { ["signedData"] = "d", ["signature"] = "s" });
        Assert.Equal("Purchase failed. Signature invalid.", Game.Text("StoreMessage"));
        Assert.Equal(2000000, Game.GM.playerCash);
    }

    [Fact]
    public void Job22_Offers_ShowTheWallCreditEarnedPointsAndLogTheButtons()
    {
        using var game = new Game(prefs: () => PlayerPrefs.SetInt("CASH", 100));
        Game.Tap("TapJoyOfferManager", "ShowOfferwall");
        Assert.True(Game.Logged("TapjoyAndroid.showOffers"));
        // After the manager is destroyed and a new one is made, only one handler stays on the
        // points event. The 250 points are logged once and credited once, 100 + 250 = 350, which
        // is also saved.
        UnityEngine.Object.Destroy(Game.Find("TapJoyOfferManager"));
        Game.Wait(0.1f);
        new GameObject("TapJoyOfferManager").AddComponent(typeof(TapJoyOfferManager));
        Game.Wait(0.1f);
        Raise(typeof(TapjoyAndroidManager), "earnedTapPointsEvent", "250");
        Assert.Single(Debug.Lines, l => l.Contains("TappointsEarnedEvent: 250"));
        Game.Wait(0.5f);
        Assert.Equal(350, Game.GM.playerCash);
        Assert.Equal(350, PlayerPrefs.GetInt("CASH"));
        Game.Tap("TapJoyOfferManager", "FlurryFreeCoinsButton");
        Game.Tap("TapJoyOfferManager", "FlurryNoThanksButton");
        Assert.True(Game.Logged("Flurry: TapJoyScreen Exit Button = Free Coins Button"));
        Assert.True(Game.Logged("Flurry: TapJoyScreen Exit Button = No Thanks Button"));
        Debug.Lines.Clear();
        // Regaining focus logs a points check with 0 received.
        Host.Focus(true);
        Assert.True(Game.Logged("TapPointsReceived: 0"));
    }

    [Fact]
    public void Job23_Ads_ShowByChanceAndOnTheButtons()
    {
        using var game = new Game();
        Debug.Lines.Clear();
        // The argument sets the chance: 0 shows no ad, while 1 shows one through one of two ad
        // calls.
        Game.Tap("Gui", "ShowAds", 0f);
        Assert.False(Game.Logged("SHOW ADS"));
        Game.Tap("Gui", "ShowAds", 1f);
        Assert.True(Game.Logged("SHOW ADS"));
        Assert.True(Game.Logged("ChartBoostAndroid.showInterstitial") || Game.Logged("TapjoyAndroid.showFeaturedApp"));
        Game.Tap("GameManager", "MoreGames");
        Assert.True(Game.Logged("ChartBoostAndroid.showMoreApps"));
        Game.Tap("GameManager", "MoreOffers");
        Assert.True(Game.Logged("MoreOffers tapped"));
        Game.Tap("GameManager", "ShowRevMob");
        Assert.True(Game.Logged("RevMob.ShowFullscreen"));
    }

    [Fact]
    public void Job24_Screenshots_NumberedPngsAndAHighresOneOnK()
    {
        using var game = new Game();
        string cwd = Directory.GetCurrentDirectory();
        // Screenshots are written to the current directory, so it is pointed at the test folder
        // and restored in finally even if an assert fails.
        Directory.SetCurrentDirectory(game.Folder);
        try
        {
            // Numbering starts at 1, but that file already exists, so the two shots become numbers
            // 2 and 3.
            Screenshot.startNumber = 1;
            File.WriteAllText("4x4 Offroad Screenshot 1.png", "");
            foreach (string button in new[] { "Screenshot", "Screenshot", "k" })
            {
                Input.Press(button);
                Game.Wait(0.02f);
                Input.Release(button);
            }
            // Both files start with the four bytes listed, and the k key writes one highres file.
            foreach (string shot in new[] { "4x4 Offroad Screenshot 2.png", "4x4 Offroad Screenshot 3.png" })
                Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(shot).Take(4));
            Assert.Single(Directory.GetFiles(game.Folder, "highres_screen*.png"));
        }
        finally { Directory.SetCurrentDirectory(cwd); }
    }

    [Fact]
    public void Job25_Progress_SaveLoadResetsDebugUnlocksAndExit()
    {
        using var game = new Game(prefs: () => PlayerPrefs.SetInt("CASH", 900));
        GameManager gm = Game.GM;
        TrackDatabase db = gm.trackDatabase;
        // Saving progress and loading it back restores cup 2's unlock, the track's won flag and
        // its 12.5 lap time.
        db.cupRaces[2].unlocked = true;
        db.cupRaces[2].cupTracks[3].won = true;
        db.cupRaces[2].cupTracks[3].bestLapTime = 12.5f;
        gm.SavePlayerProgress();
        db.cupRaces[2].unlocked = false;
        db.cupRaces[2].cupTracks[3].won = false;
        gm.LoadPlayerProgress();
        Assert.True(db.cupRaces[2].unlocked && db.cupRaces[2].cupTracks[3].won);
        Assert.Equal(12.5f, db.cupRaces[2].cupTracks[3].bestLapTime);

        // Reset leaves only cup 0 and its track 0 unlocked, with every lap time at 1000000.
        Game.Tap("GameManager", "ResetPlayerProgress");
        Assert.False(db.cupRaces[2].unlocked);
        Assert.True(db.cupRaces[0].unlocked && db.cupRaces[0].cupTracks[0].unlocked);
        Assert.Equal(1, db.cupRaces.Sum(c => c.cupTracks.Count(t => t.unlocked)));
        Assert.All(db.cupRaces.SelectMany(c => c.cupTracks), t => Assert.Equal(1000000f, t.bestLapTime));

        gm.carUnlockStatus[3] = 1;
        // Car unlocks reset to the default list of 1 followed by 26 zeros, and cash resets to 0.
        Game.Tap("GameManager", "ResetCarUnlockStatus");
        Assert.Equal("1" + string.Concat(Enumerable.Repeat(",0", 26)), PlayerPrefs.GetString("CAR_UNLOCK"));
        Game.Tap("GameManager", "ResetPlayerCash");
        Assert.Equal(0, gm.playerCash);
        // The debug unlock marks every track of cup 0 as unlocked and won.
        Game.Tap("GameManager", "DebugUnlockCurrentCup");
        Assert.All(db.cupRaces[0].cupTracks, t => Assert.True(t.unlocked && t.won));
        Game.Tap("Gui", "HACKME");
        Assert.Equal(800000, PlayerPrefs.GetInt("CASH"));
        Assert.Equal(1, PlayerPrefs.GetInt("FREEDRIVE_UNLOCKED"));

        // With the last-grid setting the player starts at (2, 2, -20.5) instead of (-2, 2, 0.5).
        Game.Tap("GameManager", "SetPlayerIsLastCarInStartGrid");
        Car player = Game.StartCupRace();
        Assert.Equal(new Vector3(2, 2, -20.5f), player.transform.position);

        // CASH written just before exit must still read 5 once the prefs path is assigned again.
        PlayerPrefs.SetInt("CASH", 5);
        Game.Tap("GameManager", "ExitGame");
        Assert.True(Host.QuitRequested);
        PlayerPrefs.FilePath = PlayerPrefs.FilePath;
        Assert.Equal(5, PlayerPrefs.GetInt("CASH"));
    }

    [Fact]
    public void Job26_TrackFiles_SaveWritesWhatLoadReadsBack()
    {
        using var game = new Game();
        TrackManager tracks = TrackManager.GetInstance();
        // Track 0 of cup 0 is loaded and saved as track 1. The result has 17 lines: nine waypoint
        // lines, a Respawn line and the start waypoint's data.
        tracks.LoadTrack(0, 0);
        Game.Wait(0.1f);
        Vector3[] before = GameObject.FindGameObjectsWithTag("Waypoint").Select(w => w.transform.position).ToArray();
        tracks.SaveTrack(0, 1);
        string text = Game.GM.trackDatabase.cupRaces[0].cupTracks[1].trackData;
        string[] lines = text.Split('\n');
        Assert.Equal(17, lines.Length);
        Assert.Equal(9, lines.Count(l => l.StartsWith("Waypoint:")));
        Assert.Contains(lines, l => l.StartsWith("Respawn:0*0*0*0*0*0*1*1*1*1*"));
        Assert.Contains("name:Waypoint 0 - Start#startWaypoint:True#nextWaypoint:Waypoint 1#nextCheckpoint:Waypoint 2#speedLimit:20#isCheckpoint:True#", text);

        // Purging removes every prop tag and the checkpoint poles but keeps the Respawn object.
        tracks.PurgeTrack();
        Game.Wait(0.02f);
        foreach (string tag in TrackManager.propsTags.Where(t => t != "Respawn").Append("Checkpoint Pole"))
            Assert.Empty(GameObject.FindGameObjectsWithTag(tag));
        Assert.NotNull(GameObject.FindWithTag("Respawn"));

        // Loading track 1 back gives the same waypoint positions, numbered 0 to 8.
        tracks.LoadTrack(0, 1);
        Game.Wait(0.02f);
        Assert.Equal(before, GameObject.FindGameObjectsWithTag("Waypoint").Select(w => w.transform.position));
        Assert.Equal(9, GameObject.Find("Waypoint 8").GetComponent<Waypoint>().waypointNumber + 1);
        // Moving by (10, 0, 0) shifts every waypoint and moves the Respawn from the origin to (10,
        // 0, 0).
        tracks.MoveTrackItemsByOffset(new Vector3(10, 0, 0));
        Assert.Equal(before.Select(p => p + new Vector3(10, 0, 0)), GameObject.FindGameObjectsWithTag("Waypoint").Select(w => w.transform.position));
        Assert.Equal(new Vector3(10, 0, 0), GameObject.FindWithTag("Respawn").transform.position);
        tracks.SaveFreedriveTrack();
        Assert.StartsWith("Waypoint:10*1.5*10*", Game.GM.trackDatabase.freedriveTrack);
    }

    [Fact]
    public void Job27_LevelMeshesAndTextures_CombineShadeStreamAndSkin()
    {
        using var game = new Game();
        GameManager gm = Game.GM;
        // The level's combined meshes carry the ground_1 and wall_1 materials, and the original
        // Ground renderer is switched off.
        Transform level = gm.industryLevelRootGO.transform;
        Transform[] combined = level.Cast<Transform>().Where(t => t.name == "Combined mesh").ToArray();
        Assert.Equal(new[] { "ground_1", "wall_1" }, combined.Select(t => t.renderer.sharedMaterial.name));
        Assert.False(level.FindChild("Ground").renderer.enabled);

        // After the fix the ground mesh sits on layer 11 and receives shadows, while the wall
        // stays on layer 0 without them; neither mesh casts shadows.
        Game.Tap("GameManager", "FixCombinedMeshes");
        Game.Tap("GameManager", "DisablesShadowsOnCombinedMeshes");
        Assert.Equal(new[] { 11, 0 }, combined.Select(t => t.gameObject.layer));
        Assert.Equal(new[] { false, false }, combined.Select(t => t.renderer.castShadows));
        Assert.Equal(new[] { true, false }, combined.Select(t => t.renderer.receiveShadows));

        // On the editor platform the texture bundle lists car_0 and car_5. Car 0 gets a modified
        // material with the new texture, while car 1, which is not in the bundle, keeps its normal
        // texture.
        Application.platform = RuntimePlatform.OSXEditor;
        File.WriteAllText(Path.Combine(game.Folder, "4x4OffroadCarTextures.unity3d"), "car_0\ncar_5\n");
        Game.Tap("GameManager", "StreamCarTextures");
        Material highres = gm.GetCarHighresMaterial(0);
        Assert.Equal("car_0 (Modified)", highres.name);
        Assert.Equal("car_0", highres.mainTexture.name);
        Assert.NotSame(gm.carMaterials[0].mainTexture, highres.mainTexture);
        Assert.Same(gm.carMaterials[1].mainTexture, gm.GetCarHighresMaterial(1).mainTexture);

        // Skins and the highres material apply to the demo car's body and to every wheel.
        Car demo = Game.Find("Demo Car Rotate").GetComponentInChildren();
        demo.SetSkin(1);
        Assert.Same(demo.carSkin[1], demo.bodyGraphicsObject.renderer.sharedMaterial);
        demo.SetNewMaterial(highres);
        Assert.All(demo.wheelGraphics, w => Assert.Same(highres, w.renderer.sharedMaterial));
    }
}
