// The host's part: sets the save file, loads scene 0, runs frames in real time and takes typed
// input, one command a line: click PATH, drag PATH FRACTION, send PATH METHOD [ARG], show [PATH],
// wait SECONDS, quit.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Drives the game from a console. It sets a save file path unless one is already set, starts the
/// host, then loops, stepping frames by real elapsed time and, between frames, handling text lines
/// that a background thread queues. The first word of each line picks the action, and wait holds
/// back the lines after it while frames keep running. Click, drag and send report a missing or
/// unusable object and go on. Quit, or the end of input once any wait is over, pauses the host and
/// prints "saved".
/// </summary>
static class Player
{
    static int Main()
    {
        // An existing setting wins; otherwise the save lives under "save" in the working
        // directory.
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("VALNODOR_PLAYERPREFS")))
        {
            Directory.CreateDirectory("save");
            Environment.SetEnvironmentVariable("VALNODOR_PLAYERPREFS", Path.GetFullPath("save/PlayerPrefs.txt"));
        }
        var input = new BlockingCollection<string>();
        // ReadLine blocks, so it runs on its own thread. CompleteAdding at end of input is what
        // the check after the command loop picks up. As a background thread it cannot keep the
        // process alive.
        new Thread(() => { string line; while ((line = Console.ReadLine()) != null) input.Add(line); input.CompleteAdding(); }) { IsBackground = true }.Start();

        System.Reflection.Assembly.Load("ValnoDor");      // the game's scripts, which the scene names
        Host.Start();
        var clock = Stopwatch.StartNew();
        double last = 0, waitUntil = 0;
        while (true)
        {
            double now = clock.Elapsed.TotalSeconds;
            // The step is at least 1 ms, so a frame right after the last still advances time.
            Host.Frame((float)Math.Max(now - last, 0.001));
            last = now;
            // During a wait, lines stay queued and are taken only once now reaches waitUntil.
            while (now >= waitUntil && input.TryTake(out var line))
            {
                // With a limit of four parts, words[1] is the first argument. The other commands
                // take their text from the trimmed line, cut after the command word and its space.
                var words = line.Trim().Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                switch (words[0])
                {
                    case "quit": Quit(); return 0;
                    // Invariant culture makes "1.5" mean one and a half seconds in any locale.
                    case "wait": waitUntil = now + double.Parse(words[1], CultureInfo.InvariantCulture); break;
                    case "show": Show(words.Length > 1 ? line.Trim().Substring(5) : null); break;
                    case "click": Click(line.Trim().Substring(6)); break;
                    case "drag": Drag(line.Trim().Substring(5)); break;
                    case "send": Send(line.Trim().Substring(4).Trim()); break;
                    default: Console.WriteLine("? " + line); break;
                }
            }
            if (input.IsCompleted && now >= waitUntil) { Quit(); return 0; }
            Thread.Sleep(20);
        }
    }

    static GameObject At(string path)
    {
        var go = Host.Find(path);
        if (go == null) Console.WriteLine("no object at " + path);
        return go;
    }

    static void Click(string path)
    {
        var go = At(path);
        if (go == null) return;
        // A click needs a Button that is active in the hierarchy and interactable. Handler
        // exceptions are logged so the loop keeps running.
        if (!go.TryGetComponent<Button>(out var button) || !go.activeInHierarchy || !button.interactable) { Console.WriteLine("not clickable: " + path); return; }
        try { button.onClick.Invoke(); } catch (Exception e) { UnityEngine.Debug.LogError(e); }
    }

    // The pointer dragged to FRACTION (0 left, 1 right) along the handle's track, its parent.
    static void Drag(string line)
    {
        int space = line.LastIndexOf(' ');
        var go = At(line.Substring(0, space));
        if (go == null) return;
        if (!go.TryGetComponent<IDragHandler>(out var handler) || !((Behaviour)handler).isActiveAndEnabled) { Console.WriteLine("not draggable: " + line.Substring(0, space)); return; }
        var track = (RectTransform)go.transform.parent;
        // For a track at x 400 that is 200 wide, fraction 0.25 gives 400 + (0.25 - 0.5) * 200 =
        // 350.
        float x = track.position.x + (float.Parse(line.Substring(space + 1), CultureInfo.InvariantCulture) - 0.5f) * track.sizeDelta.x;
        try { handler.OnDrag(new PointerEventData(null) { position = new Vector2(x, track.position.y) }); } catch (Exception e) { UnityEngine.Debug.LogError(e); }
    }

    // PATH may hold spaces: the longest run of words that names an object is the path.
    static void Send(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // For "Menu/Popup Window SetActive true", k = 3 tries "Menu/Popup Window SetActive" first.
        // k = 2 then finds "Menu/Popup Window", with method SetActive and argument "true".
        for (int k = words.Length - 1; k >= 1; k--)
        {
            var go = Host.Find(string.Join(" ", words, 0, k));
            if (go == null) continue;
            var arg = k + 1 < words.Length ? string.Join(" ", words, k + 1, words.Length - k - 1) : null;
            // The scene's wiring also calls the object's own SetActive, which opens and closes popups.
            if (words[k] == "SetActive") go.SetActive(bool.Parse(arg));
            else if (arg != null) go.SendMessage(words[k], arg);
            else go.SendMessage(words[k]);
            return;
        }
        Console.WriteLine("send PATH METHOD [ARG]: no object at the start of " + line);
    }

    static void Show(string path)
    {
        // With no path, every root is listed under its own name.
        if (path == null) { foreach (var root in Host.Roots) Show(root.transform, root.name); return; }
        var go = At(path);
        if (go != null) Show(go.transform, path);
    }

    static void Show(Transform t, string path)
    {
        // An inactive object hides its whole subtree.
        if (!t.gameObject.activeInHierarchy) return;
        // Newlines become " / " so each text prints on one line. An object with both text kinds
        // prints twice.
        if (t.TryGetComponent<TMP_Text>(out var tmp) && !string.IsNullOrEmpty(tmp.text)) Console.WriteLine(path + ": " + tmp.text.Replace("\n", " / "));
        if (t.TryGetComponent<Text>(out var text) && !string.IsNullOrEmpty(text.text)) Console.WriteLine(path + ": " + text.text.Replace("\n", " / "));
        for (int i = 0; i < t.childCount; i++) Show(t.GetChild(i), path + "/" + t.GetChild(i).gameObject.name);
    }

    static void Quit()
    {
        Host.Pause(true);
        Console.WriteLine("saved");
    }
}
