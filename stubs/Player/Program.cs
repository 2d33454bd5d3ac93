// Part of the Player (the host that plays the engine's player): the console program, and Host,
// which builds the scene, runs the game's frames and is its keyboard, mouse and screen, one input
// line at a time. Tests drive Host in process the same way.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static void Main()
    {
        // A terminal gets real time; redirected input runs as fast as it can, in game time.
        var host = new Host(Console.WriteLine) { RealTime = !Console.IsInputRedirected };
        host.Start();
        if (host.RealTime)
        {
            // Frames go on while the next line is awaited, so a thread reads and queues the lines.
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string read;
                while ((read = Console.ReadLine()) != null)
                    lines.Add(read);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            while (!Engine.Quitting && !lines.IsCompleted)
            {
                if (lines.TryTake(out string line))
                    host.Execute(line);
                else
                    host.Frame();
            }
        }
        else
        {
            string line;
            while (!Engine.Quitting && (line = Console.ReadLine()) != null)
                host.Execute(line);
        }
        host.Stop();
    }
}

/// <summary>
/// Plays the game: Start builds the scene; Execute runs one input line (a control to press,
/// `hold`, `wait`, `type`, `click` or `screen`) and returns what it printed: the game's log lines,
/// then the visible texts that changed, as `ObjectName: text` without rich-text tags.
/// </summary>
public sealed class Host
{
    const int FramesPerSecond = 60;
    const int PressFrames = 6; // 0.1 s held, then 0.1 s released

    // Rich-text tags of the text components, e.g. <color=red>, </color>, <b>, <mspace=0.85em>.
    static readonly Regex Tags = new Regex(
        @"</?(color|b|i|u|s|size|mspace|cspace|alpha|font|material|mark|line-height|line-indent|indent|align|" +
        @"voffset|pos|width|margin|sup|sub|smallcaps|lowercase|uppercase|allcaps|noparse|nobr|rotate|style|" +
        @"link|gradient|sprite|space|page|br)(=[^>]*)?>|<#[0-9a-f]{3,8}>", RegexOptions.IgnoreCase);

    readonly Action<string> print;
    readonly Stopwatch clock = new Stopwatch();
    readonly object writing = new object();
    Dictionary<Component, string> shown = new Dictionary<Component, string>(ReferenceEqualityComparer.Instance);
    StringBuilder output;
    long pacedFrames;

    /// <summary>
    /// Runs frames in real time (60 a second) rather than as fast as possible.
    /// </summary>
    public bool RealTime { get; set; }

    /// <param name="print">Receives each output line as it happens (the console program's output).</param>
    public Host(Action<string> print = null)
    {
        this.print = print;
        Engine.Log = (message, error) => Write(error ? "ERROR " + message : message);
    }

    /// <summary>
    /// Builds the scene afresh through SceneManager.LoadScene and runs its first frame; returns what
    /// that printed, as Execute does.
    /// </summary>
    public string Start()
    {
        GameScene.Register();
        Engine.Clear();
        shown.Clear();
        SceneManager.LoadScene(GameScene.Name);
        return Run(() =>
        {
            Step(1);
            PrintTexts(false);
        });
    }

    /// <summary>
    /// Runs one input line and returns what it printed.
    /// </summary>
    public string Execute(string line) => Run(() => Do(line.Trim()));

    /// <summary>
    /// One frame with no input line (in real time, while waiting for one).
    /// </summary>
    public void Frame() => Step(1);

    /// <summary>
    /// Saves PlayerPrefs, as the engine's player does on the way out.
    /// </summary>
    public void Stop() => PlayerPrefs.Save();

    string Run(Action action)
    {
        output = new StringBuilder();
        try
        {
            action();
            lock (writing)
                return output.ToString();
        }
        finally
        {
            output = null;
        }
    }

    void Do(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case null:
                break;
            case "wait":
                if (words.Length == 2 && Number(words[1], out float seconds))
                    Step(Frames(seconds));
                else
                    Write("Usage: wait <seconds>");
                break;
            case "hold":
                Hold(words);
                break;
            case "type":
                Type(line.Substring(4).TrimStart());
                break;
            case "click":
                bool left = words.Length > 2 && words[1] == "left";
                Click(string.Join(" ", words.Skip(left ? 2 : 1)), left);
                break;
            case "screen":
                PrintTexts(true);
                // The gamepad's rumble motors, while they turn.
                string speeds = string.Format(CultureInfo.InvariantCulture, "{0:0.00} {1:0.00}", Gamepad.current.motorSpeeds.x, Gamepad.current.motorSpeeds.y);
                if (speeds != "0.00 0.00")
                    Write("Gamepad rumble: " + speeds);
                return;
            default:
                Press(words[0]);
                break;
        }
        PrintTexts(false);
    }

    // A control: held for 0.1 s of game time, then released for 0.1 s.
    void Press(string control)
    {
        if (!SetValue(control, new Vector2(1, 0)))
        {
            Write("Unknown control or command: " + control);
            return;
        }
        Step(PressFrames);
        SetValue(control, Vector2.zero);
        Step(PressFrames);
    }

    // Several controls joined with '+' (`k+j`) are set together, in the same frame; if one is
    // unknown, none stays set.
    static bool SetValue(string controls, Vector2 value)
    {
        var names = controls.Split('+');
        bool known = true;
        foreach (var name in names)
            known &= InputSystem.SetValue(name, value);
        if (!known)
            foreach (var name in names)
                InputSystem.SetValue(name, Vector2.zero);
        return known;
    }

    // hold <control> <seconds> [x [y]]: a button at 1, an axis or stick at the value.
    void Hold(string[] words)
    {
        float x = 1, y = 0;
        if (words.Length < 3 || words.Length > 5 || !Number(words[2], out float seconds) ||
            words.Length > 3 && !Number(words[3], out x) || words.Length > 4 && !Number(words[4], out y))
        {
            Write("Usage: hold <control> <seconds> [x [y]]");
            return;
        }
        if (!SetValue(words[1], new Vector2(x, y)))
        {
            Write("Unknown control: " + words[1]);
            return;
        }
        Step(Frames(seconds));
        SetValue(words[1], Vector2.zero);
        Step(1);
    }

    // Types into the focused text field: the active input field of the scene.
    void Type(string text)
    {
        var field = Engine.SceneObjects.Where(o => o.activeInHierarchy)
            .Select(o => o.GetComponent<InputField>()).FirstOrDefault(f => f != null);
        if (field == null)
            Write("No text field has the focus");
        else
            field.text += text;
    }

    // The mouse moves onto the text line (pointer enter), then clicks it: on its left half at x 100,
    // else at x 600. The handlers may be on the text's object or on one of its parents.
    void Click(string text, bool left)
    {
        var target = Visible().FirstOrDefault(v => Lines(v.Value).Any(l => l.Contains(text, StringComparison.OrdinalIgnoreCase))).Key;
        for (var t = target?.transform; t != null && text.Length > 0; t = t.parent)
        {
            var components = t.gameObject.GetComponents(typeof(Component));
            var enter = components.OfType<IPointerEnterHandler>().ToList();
            var click = components.OfType<IPointerClickHandler>().ToList();
            if (enter.Count + click.Count == 0)
                continue;
            var data = new PointerEventData { pressPosition = new Vector2(left ? 100 : 600, 0) };
            enter.ForEach(h => h.OnPointerEnter(data));
            Step(1);
            click.ForEach(h => h.OnPointerClick(data));
            Step(2 * PressFrames);
            return;
        }
        Write($"Nothing to click on '{text}'");
    }

    // Prints the visible texts: all of them, or those that changed since the last print. A text
    // of several lines that scrolled (the console) prints only its lines that are new.
    void PrintTexts(bool all)
    {
        var now = Visible();
        foreach (var (component, text) in now)
        {
            shown.TryGetValue(component, out string old);
            if (all || old != text)
            {
                var lines = Lines(text).ToList();
                var before = all || old == null ? new List<string>() : Lines(old).ToList();
                int kept = Enumerable.Range(0, Math.Min(lines.Count, before.Count) + 1).Reverse()
                    .First(k => lines.Take(k).SequenceEqual(before.Skip(before.Count - k)));
                foreach (var line in lines.Skip(kept == lines.Count ? 0 : kept))
                    Write(component.name + ": " + line);
            }
        }
        shown = now;
    }

    // The visible texts, in hierarchy order: text components on active scene objects, non-empty
    // once their tags are removed.
    static Dictionary<Component, string> Visible()
    {
        var texts = new Dictionary<Component, string>(ReferenceEqualityComparer.Instance);
        foreach (var root in Engine.SceneObjects.Where(o => o.transform.parent == null))
            Collect(root, texts);
        return texts;
    }

    static void Collect(GameObject go, Dictionary<Component, string> texts)
    {
        if (!go.activeSelf)
            return;
        Component component = go.GetComponent<TMP_Text>() ?? (Component)go.GetComponent<Text>() ?? go.GetComponent<InputField>();
        string text = component == null ? "" : Strip(component);
        if (text.Trim().Length > 0)
            texts[component] = text;
        foreach (Transform child in go.transform)
            Collect(child.gameObject, texts);
    }

    static string Strip(Component text) =>
        Tags.Replace((text as TMP_Text)?.text ?? (text as Text)?.text ?? (text as InputField)?.text ?? "", "");

    static IEnumerable<string> Lines(string text) =>
        text.Split('\n').Select(l => l.TrimEnd()).Where(l => l.Trim().Length > 0);

    void Step(int frames)
    {
        for (int i = 0; i < frames && !Engine.Quitting; i++)
        {
            if (RealTime)
                Pace();
            Engine.Frame();
        }
    }

    // Sleeps until the next frame is due; after a long stall it starts counting afresh.
    void Pace()
    {
        if (!clock.IsRunning)
            clock.Start();
        var wait = TimeSpan.FromSeconds(++pacedFrames / (double)FramesPerSecond) - clock.Elapsed;
        if (wait > TimeSpan.Zero)
            Thread.Sleep(wait);
        else if (wait < TimeSpan.FromSeconds(-0.5))
        {
            clock.Restart();
            pacedFrames = 0;
        }
    }

    // The game also logs from a worker thread (the launch's terrain generation).
    void Write(string line)
    {
        lock (writing)
        {
            output?.AppendLine(line);
            print?.Invoke(line);
        }
    }

    static int Frames(float seconds) => (int)Math.Round(seconds * FramesPerSecond);

    static bool Number(string text, out float value) =>
        float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
}
