/*
 * The start. It plays the engine's part: registers the game's levels, loads level 0 and runs three
 * seconds of frames, then reads standard input, one tap a line: "<object> <message> [argument]"
 * sends the message to the active scene object of that name (or the one holding a component of that
 * type), as a tapped NGUI button or a moved slider does; a menu button's message to Gui also
 * switches the menu panels as the scene's button does. "Balancing" ticks or clears the options'
 * checkbox and "YAxis <entry>" chooses the popup's entry, each then sending its message to Gui.
 * "Input <button>" presses an input button for one frame; an empty line only lets time pass. After
 * the start and after each line it runs one second of frames and prints the UILabels whose text
 * changed, as "<object>: <text>", and the sprites shown and hidden since the last print.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Program
{
    static readonly Dictionary<UILabel, string> shown = new Dictionary<UILabel, string>();
    static readonly Dictionary<UISlicedSprite, bool> sprites = new Dictionary<UISlicedSprite, bool>();

    // The panels that the scene's menu buttons hide and show as they send their message to Gui.
    static readonly Dictionary<string, (string off, string on)> panels = new Dictionary<string, (string, string)>
    {
        ["ShowOptionsMenu"] = ("Main Menu", "Options Menu"),
        ["LeaveOptionsMenu"] = ("Options Menu", "Main Menu"),
        ["ShowHelpMenu"] = ("Main Menu", null),
        ["LeaveHelpMenu"] = (null, "Main Menu"),
        ["ShowCupSelectionMenu"] = ("Main Menu", "Cup Selection Menu"),
        ["CupMenuBackButton"] = ("Cup Selection Menu", "Main Menu"),
        ["CarMenuBackButton"] = ("Car Selection Menu", null),
        ["FreedriveLockedBackButton"] = ("Freedrive Locked Menu", "Main Menu"),
    };

    // The options' checkbox and popup list, and the message that each sends to Gui once set.
    static readonly Dictionary<string, string> widgets = new Dictionary<string, string>
    {
        ["Balancing"] = "CheckboxBalancing",
        ["YAxis"] = "BalanceChange",
    };

    public static int Main(string[] args)
    {
        PlayerPrefs.FilePath = Path.Combine(Directory.GetCurrentDirectory(), "PlayerPrefs.txt");
        Application.dataPath = Path.Combine(Directory.GetCurrentDirectory(), "Data");
        Levels.Register();
        Host.LoadLevel(0);
        Host.Run(3f);
        PrintLabels(Console.Out);
        string line;
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.StartsWith("#")) continue;
            if (line.Length > 0)
            {
                Console.WriteLine("> " + line);
                try { Tap(line); }
                catch (Exception e) { Console.WriteLine("! " + e.GetBaseException().Message); }
            }
            Host.Run(1f);
            PrintLabels(Console.Out);
        }
        Host.Quit();
        return 0;
    }

    /// <summary>Carries out one typed line.</summary>
    public static void Tap(string line)
    {
        string[] words = line.Split(' ', 3);
        if (words[0] == "Input")
        {
            string button = line.Substring(6);
            Input.Press(button);
            Host.Step();
            Input.Release(button);
            return;
        }
        GameObject target = FindObject(words[0]) ?? throw new ArgumentException("no active object " + words[0]);
        if (widgets.TryGetValue(words[0], out string sent))
        {
            if (target.GetComponent(typeof(UICheckbox)) is UICheckbox checkbox) checkbox.isChecked = !checkbox.isChecked;
            else ((UIPopupList)target.GetComponent(typeof(UIPopupList))).selection = words.Length > 1 ? words[1] : throw new ArgumentException("no entry");
            Host.SendMessage(GameObject.Find("Gui"), sent);
            return;
        }
        string message = words.Length > 1 ? words[1] : throw new ArgumentException("no message");
        if (target.GetComponent(typeof(Gui)) != null && panels.TryGetValue(message, out var panel))
        {
            // The car menu's back button leads to the menu that it came from.
            string on = message != "CarMenuBackButton" ? panel.on : GameObject.Find("CarBackToMain") != null ? "Main Menu" : "Cup Selection Menu";
            if (panel.off != null) Panel(panel.off).SetActiveRecursively(false);
            if (on != null) Panel(on).SetActiveRecursively(true);
        }
        if (words.Length < 3) { Host.SendMessage(target, message); return; }
        MethodInfo method = target.GetComponents(typeof(Component))
            .SelectMany(c => c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == 1);
        if (method == null) { Host.SendMessage(target, message); return; }
        Host.SendMessage(target, message, Argument(words[2], method.GetParameters()[0].ParameterType));
    }

    static GameObject Panel(string name) => Host.SceneObjects.First(go => go.name == name);

    static GameObject FindObject(string name) => GameObject.Find(name)
        ?? Host.SceneObjects.FirstOrDefault(go => go.activeInHierarchy && go.GetComponents(typeof(Component)).Any(c => c.GetType().Name == name));

    static object Argument(string text, Type type)
    {
        if (typeof(Component).IsAssignableFrom(type))
            return (FindObject(text) ?? throw new ArgumentException("no active object " + text)).GetComponent(type);
        return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    /// <summary>Prints the labels whose text changed since the last print, then the sprites shown and hidden since then.</summary>
    public static void PrintLabels(TextWriter output)
    {
        var shownNow = new List<string>();
        var hiddenNow = new List<string>();
        foreach (UISlicedSprite sprite in Host.SceneObjects.SelectMany(go => go.GetComponents(typeof(UISlicedSprite))).Cast<UISlicedSprite>())
        {
            bool visible = sprite.enabled && sprite.gameObject.activeInHierarchy;
            if (sprites.TryGetValue(sprite, out bool before) && before == visible) continue;
            sprites[sprite] = visible;
            if (visible) shownNow.Add(sprite.name);
            else if (before) hiddenNow.Add(sprite.name);
        }
        foreach (UILabel label in Host.SceneObjects.SelectMany(go => go.GetComponents(typeof(UILabel))).Cast<UILabel>())
        {
            if (shown.TryGetValue(label, out string before) && before == label.text) continue;
            shown[label] = label.text;
            if (before != null || label.text.Length > 0) output.WriteLine(label.name + ": " + label.text.Replace("\n", " | "));
        }
        if (shownNow.Count > 0) output.WriteLine("shown: " + string.Join(", ", shownNow));
        if (hiddenNow.Count > 0) output.WriteLine("hidden: " + string.Join(", ", hiddenNow));
    }
}
