// The start: registers the Menu and Exercice scenes, loads Menu and runs frames in real time (one per
// 1/60 s), applying the commands typed on standard input between frames, one a frame (README, "Start").
// At the end of the input it asks the application to quit; it exits once the engine has quit.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public static class Player
{
    /// <summary>
    /// Key held by the latest "press"; Release clears it before the next command is taken, so a
    /// press lasts until then.
    /// </summary>
    static KeyCode? pressed;

    public static void RegisterScenes()
    {
        SceneManager.RegisterScene("Menu", MenuScene.Build);
        SceneManager.RegisterScene("Exercice", ExerciceScene.Build);
    }

    public static void Main()
    {
        Console.OutputEncoding = new System.Text.UTF8Encoding(false);
        RegisterScenes();
        SceneManager.LoadScene("Menu");
        var lines = new BlockingCollection<string>();
        // Background thread, so a blocked ReadLine never keeps the process alive; CompleteAdding
        // at end of input lets IsCompleted below request the quit.
        new Thread(() => { for (string l; (l = Console.ReadLine()) != null;) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
        var clock = Stopwatch.StartNew();
        string scene = "";
        int wait = 0;
        bool ended = false;
        for (long frame = 1; ; frame++)
        {
            Engine.Step();
            // scene starts empty, so the first step always reports the loaded Menu.
            if (SceneManager.GetActiveScene().name != scene) Console.WriteLine("Scene " + (scene = SceneManager.GetActiveScene().name) + " loaded");
            if (Engine.HasQuit) break;
            // wait counts the frames left from the last command; with wait 2, the next frame skips
            // input and the one after takes a line.
            if (wait > 0) wait--;
            if (wait == 0)
            {
                // Ends the previous press before taking a new command.
                Release();
                if (lines.TryTake(out var line)) wait = Command(line);
                else if (lines.IsCompleted && !ended) { ended = true; Application.Quit(); }
            }
            // Frame n is due at n*1000/60 ms, e.g. frame 3 at 50 ms; a late frame runs at once
            // without sleeping.
            long due = frame * 1000 / 60 - clock.ElapsedMilliseconds;
            if (due > 0) Thread.Sleep((int)due);
        }
    }

    /// <summary>Applies one command; returns how many frames pass before the next one.</summary>
    public static int Command(string line)
    {
        // At most three words, so the third keeps its spaces, as "input" text needs.
        var words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        // Blank and "#" lines are neither echoed nor counted as a frame.
        if (words.Length == 0 || words[0].StartsWith("#")) return 0;
        string w(int i) => i < words.Length ? words[i] : throw new Refused("missing argument");
        Console.WriteLine("> " + line.Trim());
        try
        {
            switch (w(0))
            {
                // An optional third word gives the press duration in seconds; otherwise it lasts
                // one frame.
                case "press": Input.SetKey((pressed = Key(w(1))).Value, true); return words.Length > 2 ? Frames(w(2)) : 1;
                case "hold": Input.SetKey(Key(w(1)), true); break;
                case "release": Input.SetKey(Key(w(1)), false); break;
                case "axis": Input.SetAxis(w(1), Number(w(2))); break;
                case "laser":
                    var im = Object.FindObjectOfType<InputManager>() ?? throw new Refused("no controllers in this scene");
                    // w(2) picks down or up, w(1) picks the left or right controller's device
                    // index.
                    im.laserAction.Set(Either(w(2), "down", "up"), (uint)(Either(w(1), "left", "right") ? im.leftController : im.rightController).GetDeviceIndex());
                    break;
                case "click": Control<Button>(w(1)).onClick.Invoke(); break;
                case "toggle": Control<Toggle>(w(1)).isOn = Either(w(2), "on", "off"); break;
                case "slider": Control<Slider>(w(1)).value = Number(w(2)); break;
                case "dropdown": Control<Dropdown>(w(1)).value = (int)Number(w(2)); break;
                case "input":
                    var field = Control<InputField>(w(1));
                    field.Select();
                    // With no third word the field is cleared.
                    field.text = words.Length > 2 ? w(2) : "";
                    field.onEndEdit.Invoke(field.text);
                    break;
                case "wait": return Frames(w(1));
                case "show":
                    Console.Write(w(1) == "RenderSettings" ? "RenderSettings: skybox=" + (RenderSettings.skybox != null ? RenderSettings.skybox.name : "none") + ", ambientLight=" + RenderSettings.ambientLight + "\n"
                        : Engine.Describe(Engine.Find(w(1)) ?? throw new Refused("no object " + w(1))));
                    break;
                case "quit": Application.Quit(); break;
                default: throw new Refused("unknown command " + w(0));
            }
        }
        catch (Refused e) { Console.WriteLine(e.Message); }
        catch (Exception e) { Debug.LogException(e); }
        // Every command that does not return its own count, refused ones included, takes one
        // frame.
        return 1;
    }

    /// <summary>Ends a press once its time is over.</summary>
    public static void Release()
    {
        if (pressed != null) Input.SetKey(pressed.Value, false);
        pressed = null;
    }

    /// <summary>
    /// Errors in the command line itself; they are printed to the console, while any other
    /// exception goes to the Unity log.
    /// </summary>
    class Refused : Exception { public Refused(string message) : base(message) { } }

    /// <summary>
    /// Invariant culture, so "0.5" parses the same under any locale.
    /// </summary>
    static float Number(string s) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : throw new Refused("not a number: " + s);
    static bool Either(string s, string yes, string no) => s == yes || (s == no ? false : throw new Refused("expected " + yes + " or " + no));
    /// <summary>
    /// Seconds to frames, rounded up, at least 1: 0.5 gives 30, and the 1e-4 keeps 0.1 (6.0000002)
    /// at 6 rather than 7.
    /// </summary>
    static int Frames(string seconds) => Math.Max(1, (int)Math.Ceiling(Number(seconds) * 60 - 1e-4));

    /// <summary>
    /// A leading digit is refused since Enum.TryParse would take a numeric string as any value.
    /// </summary>
    static KeyCode Key(string name) =>
        !char.IsDigit(name[0]) && Enum.TryParse(name, true, out KeyCode k) ? k : throw new Refused("unknown key " + name);

    // A control the user can reach: found by name or path, shown and interactable.
    static T Control<T>(string name) where T : Selectable
    {
        var go = Engine.Find(name) ?? throw new Refused("no object " + name);
        var c = go.GetComponent<T>() ?? throw new Refused(name + " is not a " + typeof(T).Name);
        // Checked after the component, so a hidden object of the wrong type reports the type
        // first.
        if (!go.activeInHierarchy) throw new Refused(name + " is hidden");
        if (!c.interactable) throw new Refused(name + " is locked");
        return c;
    }
}
