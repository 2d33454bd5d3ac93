using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>
/// Plays the game in process the way the Player does: the same scene, the same input lines, with
/// a fresh settings folder for each test.
/// </summary>
public abstract class Play
{
    protected Host Host;
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "play-" + Path.GetRandomFileName());

    protected Play()
    {
        Application.persistentDataPath = DataPath;
        Common.DebugMode = false;
        // The same random numbers each run, so that a test meets the same play each time.
        UnityEngine.Random.InitState(1);
        Start();
    }

    /// <summary>
    /// Starts the Player afresh on the same settings folder, as a second run would.
    /// </summary>
    protected void Start()
    {
        Host = new Host();
        Host.Start();
    }

    /// <summary>
    /// Saves and reloads the settings, then starts the Player again.
    /// </summary>
    protected void Restart()
    {
        Host.Stop();
        Application.persistentDataPath = DataPath;
        Start();
    }

    /// <summary>
    /// Runs the input lines and returns all they printed; no line may log an error.
    /// </summary>
    protected string Run(params string[] lines)
    {
        var output = new StringBuilder();
        foreach (var line in lines)
            output.Append(Host.Execute(line));
        Assert.DoesNotContain("ERROR ", output.ToString());
        return output.ToString();
    }

    /// <summary>
    /// Lets the game run until it prints the text, for at most the given game seconds.
    /// </summary>
    protected string RunUntil(string text, float seconds)
    {
        var output = new StringBuilder();
        for (float t = 0; t < seconds && !output.ToString().Contains(text); t += 0.5f)
            output.Append(Run("wait 0.5"));
        Assert.Contains(text, output.ToString());
        return output.ToString();
    }

    /// <summary>
    /// Lets a launch run until it hands over to manual flight. The terrain is made on a worker
    /// thread in real time, so this waits up to two minutes of real time, whatever the game time.
    /// </summary>
    protected string RunUntilManualFlight()
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        string output = "";
        while (!output.Contains("Switching to mode 'ManualMode'") && clock.Elapsed.TotalSeconds < 120)
            output += Run("wait 0.5");
        Assert.Contains("Switching to mode 'ManualMode'", output);
        return output;
    }

    /// <summary>
    /// From the start: VR calibration, loading and the intro, to the title menu.
    /// </summary>
    protected string BootToTitle()
    {
        return Run("enter") + RunUntil("Switching to mode 'TitleMode'", 30);
    }

    protected static WorldScript World => Engine.SceneObjects.Select(o => o.GetComponent<WorldScript>()).First(w => w != null);
}
