// Starts the game as the example does, in a fresh engine with its own PlayerPrefs file, and gives
// the tests short ways to tap, wait and look.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public sealed class Game : IDisposable
{
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    public Game(bool start = true, Action prefs = null)
    {
        Host.Reset();
        Debug.Quiet = true;
        Debug.Lines.Clear();
        Directory.CreateDirectory(Folder);
        PlayerPrefs.FilePath = Path.Combine(Folder, "PlayerPrefs.txt");
        Application.dataPath = Path.Combine(Folder, "Data");
        UnityEngine.Random.InitState(7);
        prefs?.Invoke();
        Levels.Register();
        if (start) { Host.LoadLevel(0); Host.Run(3f); }
    }

    public static GameObject Find(string name) => GameObject.Find(name) ?? Host.SceneObjects.First(g => g.name == name);
    public static T Get<T>(string name) where T : Component => Find(name).GetComponent<T>();
    public static string Text(string label) => Get<UILabel>(label).text;
    public static GameManager GM => GameManager.GetInstance();
    public static Gui Gui => Gui.GetInstance();

    /// <summary>Sends a message as a tapped button does, then runs the frames of the given seconds.</summary>
    public static void Tap(string target, string message, object value = null, float seconds = 1f)
    {
        Host.SendMessage(Find(target), message, value);
        Host.Run(seconds);
    }

    public static void Wait(float seconds) => Host.Run(seconds);
    public static int Plays(int sound) => Find("_SoundManager").GetComponents(typeof(AudioSource)).Cast<AudioSource>().ElementAt(sound).PlayCount;
    public static bool Logged(string text) => Debug.Lines.Any(l => l != null && l.Contains(text));

    /// <summary>Starts a cup race on the selected track and runs the given seconds, by default past the green light.</summary>
    public static Car StartCupRace(int track = 1, float seconds = 10f)
    {
        Tap("Gui", "ShowCupSelectionMenu");
        Tap("Gui", "ButtonTrack" + track);
        Tap("Gui", "CarSelectionRaceButton", null, seconds);
        return GM.playerCarScript;
    }

    /// <summary>The player's car reaches the waypoint of that name.</summary>
    public static void Pass(string waypoint, float seconds = 0.5f) => Tap("Player", "OnTriggerEnter", Get<BoxCollider>(waypoint), seconds);

    public static void DriveLap(float secondsEach = 0.5f)
    {
        foreach (string w in new[] { "Waypoint 0 - Start", "Waypoint 2", "Waypoint 4", "Waypoint 6", "Waypoint 0 - Start" }) Pass(w, secondsEach);
    }

    public void Dispose()
    {
        // A script's exception is logged as the engine does; none is expected in a test.
        string[] exceptions = Debug.Lines.Where(l => l != null && l.StartsWith("ERROR: System.")).ToArray();
        Host.Quit();
        Host.Reset();
        try { Directory.Delete(Folder, true); } catch (IOException) { }
        Xunit.Assert.Empty(exceptions);
    }
}

public static class GameObjectExtensions
{
    /// <summary>The Car of the first child below the object.</summary>
    public static Car GetComponentInChildren(this GameObject go) =>
        go.transform.Cast<Transform>().Select(t => t.GetComponent(typeof(Car)) as Car).First(c => c != null);
}
