// Jobs 28 to 30: the GUI helpers, driver names and scenery; and the start as the README gives it.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class HelperTests
{
    /// <summary>
    /// Draws in OnGUI so it can read the alpha that GuiFader leaves in GUI.color and count
    /// SoundButton clicks. FadeDone is reached by name from the fade coroutines below.
    /// </summary>
    public class GuiProbe : MonoBehaviour
    {
        public float alpha;
        public int clicks, callbacks;
        void OnGUI()
        {
            Globals.GuiFader();
            alpha = GUI.color.a;
            if (CompoundControls.SoundButton(new Rect(0, 0, 100, 50), "Buy")) clicks++;
        }
        void FadeDone() => callbacks++;
    }

    [Fact]
    public void Job28_GuiHelpers_FadersButtonsFormatsAndHudLabels()
    {
        using var game = new Game();
        // Prices get a dollar sign and a comma every three digits, so 1234567 gives "$1,234,567".
        Assert.Equal("$0", Globals.FormatPrice(0));
        Assert.Equal("$999", Globals.FormatPrice(999));
        Assert.Equal("$1,000", Globals.FormatPrice(1000));
        Assert.Equal("$1,234,567", Globals.FormatPrice(1234567));
        Assert.Equal("0.50", Globals.FormatSteeringSensitivity(0.5f));

        var probe = (GuiProbe)new GameObject("Probe").AddComponent(typeof(GuiProbe));
        // Fades move alpha by 1.8 per second. Fading out for 0.3 s leaves 1 - 0.54 = 0.46, and
        // fading in for 0.1 s gives 0.18.
        Globals.FadeOut();
        Game.Wait(0.3f);
        Assert.Equal(1f - 0.3f * 1.8f, probe.alpha, 2);
        Globals.FadeIn();
        Game.Wait(0.1f);
        Assert.Equal(0.1f * 1.8f, probe.alpha, 2);
        // GuiPreFade sets the transition flag and OUT before its first yield, so both already hold
        // when StartCoroutine returns. Within 0.5 s it clears the flag.
        probe.StartCoroutine(Globals.GuiPreFade());
        Assert.True(Globals.guiTransition);
        Assert.Equal(GuiFade.OUT, Globals.guiFade);
        Game.Wait(0.5f);
        Assert.False(Globals.guiTransition);
        Globals.GuiPostFade();
        Assert.Equal(GuiFade.IN, Globals.guiFade);

        // The point (50,20) lies inside the 100 by 50 button at the origin and (500,500) does not.
        // That gives one click and one play of sound 8.
        Host.Click(50, 20);
        Game.Wait(0.02f);
        Host.Click(500, 500);
        Game.Wait(0.02f);
        Assert.Equal(1, probe.clicks);
        Assert.Equal(1, Game.Plays(8));

        MenuBackgroundPlane plane = Game.Get<MenuBackgroundPlane>("MenuBackgroundPlane");
        UISlicedSprite sprite = plane.GetComponent<UISlicedSprite>();
        // Fading in at speed 2 from alpha 0 gives 0.4 to 0.7 after 0.3 s and full alpha by 0.7 s.
        // The target then gets FadeDone once.
        probe.StartCoroutine(plane.FadeInWithSpeed(0, 2f, probe.gameObject, "FadeDone"));
        Game.Wait(0.3f);
        Assert.InRange(sprite.color.a, 0.4f, 0.7f);
        Game.Wait(0.4f);
        Assert.Equal(1f, sprite.color.a);
        Assert.Equal(1, probe.callbacks);
        // Fading out at speed 4 reaches 0 within 0.6 s and sends the second FadeDone.
        probe.StartCoroutine(plane.FadeOutWithSpeed(0.2f, 4f, probe.gameObject, "FadeDone"));
        Game.Wait(0.6f);
        Assert.Equal(0f, sprite.color.a);
        Assert.Equal(2, probe.callbacks);
        plane.ToggleDisplay(false);
        Assert.False(sprite.enabled);

        var faded = new GameObject("Faded");
        ((Renderer)faded.AddComponent(typeof(MeshRenderer))).sharedMaterial = new Material { name = "m" };
        var fade = (MaterialFade)faded.AddComponent(typeof(MaterialFade));
        Game.Wait(0.02f);
        // IsFading is true as soon as the coroutine starts and false once alpha has reached 0.
        fade.StartCoroutine(fade.FadeOut(2f));
        Assert.True(fade.IsFading());
        Game.Wait(0.6f);
        Assert.False(fade.IsFading());
        Assert.Equal(0f, faded.renderer.material.color.a);
        Assert.Equal("m (Instance)", faded.renderer.material.name);

        // The cash label picks up the new balance within one frame.
        Game.GM.playerCash = 1234;
        Game.Wait(0.02f);
        Assert.Equal("Your Cash Balance: $1,234", Game.Text("MainCash"));
        Game.Get<UISlicedSprite>("CupLockedStamp").enabled = true;
        // Reopening the cup menu on the unlocked first cup hides the locked stamp and the hint,
        // whatever they showed before.
        Game.Find("Cup Selection Menu").SetActiveRecursively(true);
        Assert.False(Game.Get<UISlicedSprite>("CupLockedStamp").enabled);
        Assert.False(Game.Get<UILabel>("WinPreviousCup").enabled);
        Game.Get<GameCenterHelper>("GameCenter").counter = 4;
        // Deactivating and then reactivating the main menu resets the counter to 0 and hides the
        // button.
        Game.Find("Main Menu").SetActiveRecursively(false);
        Game.Find("Main Menu").SetActiveRecursively(true);
        Assert.Equal(0, Game.Get<GameCenterHelper>("GameCenter").counter);
        Assert.False(Game.Find("GameCenter Button").active);

        HUDCrashCashMessageManager crash = HUDCrashCashMessageManager.GetInstance();
        // Amounts added close together are summed: 130, then 70 a second later, shows $200. After
        // a further 2.1 s a new amount starts over at $10.
        crash.AddCrashCash(130);
        Game.Wait(1f);
        crash.AddCrashCash(70);
        Assert.Equal("$200 Crash Cash!", Game.Text("CrashCash"));
        Game.Wait(2.1f);
        crash.AddCrashCash(10);
        Assert.Equal("$10 Crash Cash!", Game.Text("CrashCash"));
        // The message stays fully opaque during its 0.5 s. At 0.9 s it is part-way faded, with
        // alpha between 0.5 and 0.7.
        HUDMessageManager.GetInstance().AddMessage("Hello", 0.5f);
        Game.Wait(0.4f);
        Assert.Equal(1f, Game.Get<UILabel>("Message").color.a);
        Game.Wait(0.5f);
        Assert.InRange(Game.Get<UILabel>("Message").color.a, 0.5f, 0.7f);
    }

    [Fact]
    public void Job29_DriverNames_ResetShufflesTheNames()
    {
        using var game = new Game();
        DriverNameManager names = Game.Get<DriverNameManager>("DriverNameManager");
        // The reset sets the counter to 0 and refills UsedDriverNames with the same 48 names in
        // another order. Game fixes the random seed at 7, so this order repeats from run to run.
        names.UsedDriverNamesCounter = 5;
        Game.Tap("DriverNameManager", "ResetDriverNames");
        Assert.Equal(0, names.UsedDriverNamesCounter);
        Assert.Equal(names.DriverNames.OrderBy(n => n), names.UsedDriverNames.OrderBy(n => n));
        Assert.NotEqual(names.DriverNames, names.UsedDriverNames);
        Assert.Equal(48, names.DriverNames.Length);
    }

    [Fact]
    public void Job30_Scenery_CraneDemoCarAndLoadingScreenMove()
    {
        using var game = new Game(start: false);
        // Level 0 is loaded without running, and a single step already turns the loading screen
        // and switches to level 2.
        Host.LoadLevel(0);
        GameObject loading = Game.Find("LoadingScreen");
        Host.Step();
        Assert.NotEqual(Quaternion.identity.w, loading.transform.rotation.w);
        Assert.Equal(2, Host.LoadedLevel);
        Game.Wait(3f);

        MoveDemoCar move = MoveDemoCar.GetInstance();
        // The mover settles at (0,100,0). The stand turns about 28 to 29.5 degrees per second,
        // measured modulo 360 so that wrapping past 0 does not matter.
        Game.Wait(1f);
        Assert.Equal(new Vector3(0, 100, 0), move.mover.transform.position);
        Transform rotate = Game.Find("Demo Car Rotate").transform;
        float yaw = rotate.eulerAngles.y;
        Game.Wait(1f);
        Assert.InRange(Mathf.Repeat(rotate.eulerAngles.y - yaw, 360f), 28f, 29.5f);
        // FlyOuterPos brings the mover to outerPos within 2 s.
        move.FlyOuterPos();
        Game.Wait(2f);
        Assert.Equal(move.outerPos, move.mover.transform.position);

        var crane = new GameObject("Crane");
        // After 30 s the crane has turned away from identity.
        crane.AddComponent(typeof(Crane));
        Game.Wait(30f);
        Assert.NotEqual(Quaternion.identity.w, crane.transform.rotation.w);
    }

    [Fact]
    public void TheStart_ShowsTheMenuAndTheFirstTwoCups()
    {
        using var game = new Game(start: false);
        string cwd = Directory.GetCurrentDirectory();
        var output = new StringWriter();
        TextWriter stdout = System.Console.Out;
        TextReader stdin = System.Console.In;
        try
        {
            // Main runs in the temporary folder with stdin giving one command per line. The
            // finally block restores the directory and both console streams even if Main throws,
            // because the rest of the test run shares them.
            Directory.SetCurrentDirectory(game.Folder);
            // Most lines name an object and a message. Of the last two, "Balancing" and "YAxis
            // Backward" leave IN_AIR_CONTROL at 0 and Y-AXIS at -1. A line whose object is not
            // active prints "! no active object" followed by its name.
            System.Console.SetIn(new StringReader("Gui ShowCupSelectionMenu\nGui NextCup\nPlayer Missing\nGui ShowOptionsMenu\nBalancing\nYAxis Backward\n"));
            System.Console.SetOut(output);
            Assert.Equal(0, Program.Main(new string[0]));
        }
        finally
        {
            System.Console.SetOut(stdout);
            System.Console.SetIn(stdin);
            Directory.SetCurrentDirectory(cwd);
        }
        string text = output.ToString();
        // The output begins with the main menu's cash label. Each command is echoed after "> ",
        // and every listed line is matched whole, newline included.
        Assert.StartsWith("MainCash: Your Cash Balance: $0", text);
        foreach (string line in new[] { "> Gui ShowCupSelectionMenu", "CupName: Bronze Cup", "TrackName2: Scrap Yard 1", "TrackButton2: $10,000",
            "> Gui NextCup", "CupName: Silver Cup", "shown: CupLockedStamp", "! no active object Player" })
            Assert.Contains(line + System.Environment.NewLine, text);
        Assert.True(File.Exists(Path.Combine(game.Folder, "PlayerPrefs.txt")));
        Assert.Equal(new[] { 0, -1 }, new[] { PlayerPrefs.GetInt("IN_AIR_CONTROL"), PlayerPrefs.GetInt("Y-AXIS") });
    }

    [Fact]
    public void Singletons_LogTheMissingClassByName()
    {
        using var game = new Game(start: false);
        // With no level loaded there is no HUDRankingManager, so GetInstance returns null and logs
        // that class name.
        Assert.Null(HUDRankingManager.GetInstance());
        Assert.True(Game.Logged("Could not locate a HUDRankingManager object."));
    }
}
