using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ProfilePersistence;
using UnityEngine;
using Xunit;

/// <summary>
/// Plays the game through the host program (example), as a player would: one process a game,
/// commands on its input, what it prints read back. The data folder is kept until disposed.
/// </summary>
public sealed class GameDriver : IDisposable
{
    private const string Marker = "wait 0";

    private readonly Process mProcess;
    private readonly BlockingCollection<string> mLines = new BlockingCollection<string>();
    private readonly List<string> mLog = new List<string>();

    public string dataPath { get; }

    /// <summary>Everything the game has printed so far.</summary>
    public IReadOnlyList<string> log
    {
        get { return mLog; }
    }

    public GameDriver(params string[] iFlags) : this(null, iFlags)
    {
    }

    public GameDriver(string iDataPath, params string[] iFlags)
    {
        dataPath = iDataPath ?? NewDataPath();
        ProcessStartInfo lStart = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
            WorkingDirectory = AppContext.BaseDirectory
        };
        lStart.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "example.dll"));
        lStart.ArgumentList.Add("--data");
        lStart.ArgumentList.Add(dataPath);
        foreach (string lFlag in iFlags)
        {
            lStart.ArgumentList.Add(lFlag);
        }
        // Offline, whatever the machine's network, unless a test points the game at a server.
        lStart.Environment["ZR_REACHABILITY_URL"] = Environment.GetEnvironmentVariable("ZR_REACHABILITY_URL") ?? "http://127.0.0.1:9/";
        mProcess = Process.Start(lStart);
        mProcess.OutputDataReceived += (iSender, iLine) =>
        {
            if (iLine.Data != null)
            {
                mLines.Add(iLine.Data);
            }
        };
        mProcess.BeginOutputReadLine();
    }

    /// <summary>A new folder name under the temporary folder, for a game's data.</summary>
    public static string NewDataPath()
    {
        return Path.Combine(Path.GetTempPath(), "zr-test-" + Guid.NewGuid().ToString("N"));
    }

    /// <summary>Runs one host command and returns what it printed.</summary>
    public List<string> Send(string iCommand)
    {
        mProcess.StandardInput.WriteLine(iCommand);
        mProcess.StandardInput.WriteLine(Marker);
        mProcess.StandardInput.Flush();
        List<string> lOutput = new List<string>();
        string lLine;
        while (mLines.TryTake(out lLine, TimeSpan.FromSeconds(120)))
        {
            mLog.Add(lLine);
            if (lLine == "> " + Marker)
            {
                return lOutput;
            }
            if (lLine != "> " + iCommand)
            {
                lOutput.Add(lLine);
            }
        }
        throw new TimeoutException("the game stopped answering after: " + iCommand + (mProcess.HasExited ? " (it exited with code " + mProcess.ExitCode + ")" : ""));
    }

    /// <summary>
    /// Lets frames and real time pass, up to iSeconds of real time, until `look` shows a line
    /// holding iText, and returns that look; fails the test when it does not. What comes over the
    /// network (the reachability check, the store's connection, the event server's answers) comes
    /// in real time, however fast the frames run.
    /// </summary>
    public List<string> WaitInRealTime(string iText, double iSeconds = 30)
    {
        Stopwatch lClock = Stopwatch.StartNew();
        for (List<string> lLook = Look(); ; lLook = Look())
        {
            if (lLook.Any(_line => _line.Contains(iText)))
            {
                return lLook;
            }
            Assert.True(lClock.Elapsed.TotalSeconds < iSeconds, iText + " did not show in " + iSeconds + " s:\n" + string.Join("\n", lLook));
            System.Threading.Thread.Sleep(100);
            Send("wait 0.1");
        }
    }

    public List<string> Look()
    {
        return Send("look");
    }

    /// <summary>The centre of the first thing `look` shows whose line holds iName, or null.</summary>
    public Vector2? Find(string iName)
    {
        string lLine = Look().FirstOrDefault(iLook => iLook.Contains(iName) && iLook.Contains(" at "));
        if (lLine == null)
        {
            return null;
        }
        Match lMatch = Regex.Match(lLine, @" at (-?\d+) (-?\d+) \[");
        return new Vector2(float.Parse(lMatch.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(lMatch.Groups[2].Value, CultureInfo.InvariantCulture));
    }

    /// <summary>Taps what `look` shows under iName; fails the test when nothing is there.</summary>
    public List<string> Tap(string iName)
    {
        Vector2? lAt = Find(iName);
        Assert.True(lAt.HasValue, iName + " is not on screen");
        return Send(string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", lAt.Value.x, lAt.Value.y));
    }

    /// <summary>The profile the game saved, read by the game's own persistence code.</summary>
    public PlayerProfile SavedProfile()
    {
        return SavedProfile(dataPath);
    }

    /// <summary>The profile saved in iDataPath, read by the game's own persistence code.</summary>
    public static PlayerProfile SavedProfile(string iDataPath)
    {
        string lPrevious = Host.persistentDataPath;
        Host.persistentDataPath = iDataPath;
        try
        {
            ProfileLoadRequest lRequest;
            new ProfilePersistenceController().LoadProfile(out lRequest);
            return lRequest.profile;
        }
        finally
        {
            Host.persistentDataPath = lPrevious;
        }
    }

    /// <summary>
    /// In a development build, adds iClicks steps of each resource in the debug Profile window (not
    /// saved) and goes back.
    /// </summary>
    public void EditProfile(params (string label, int clicks)[] iSteps)
    {
        // The second of the two debug buttons opens the Profile window.
        Send("tap " + Position(Look().Where(_line => _line.Contains("Button_DebugNetwork_Inactive")).ElementAt(1)));
        Send("wait 0.5");
        List<string> lLook = Look();
        foreach ((string label, int clicks) lStep in iSteps)
        {
            int lLabel = lLook.FindIndex(_line => _line.Contains("\" " + lStep.label + ":"));
            string lPlus = Position(lLook.Skip(lLabel).First(_line => _line.Contains("gui button \" + \"")));
            for (int i = 0; i < lStep.clicks; i++)
            {
                Send("click " + lPlus);
            }
        }
        Send("click " + Position(lLook.First(_line => _line.Contains("gui button \"Back\""))));
        Send("wait 0.5");
    }

    /// <summary>"X Y" of the centre a `look` line gives.</summary>
    private static string Position(string iLine)
    {
        return Regex.Match(iLine, @" at (-?\d+ -?\d+) \[").Groups[1].Value;
    }

    /// <summary>Closes the game as a player does; the data folder stays until disposed.</summary>
    public void Quit()
    {
        mProcess.StandardInput.WriteLine("quit");
        mProcess.StandardInput.Flush();
        Assert.True(mProcess.WaitForExit(20000), "the game did not quit");
    }

    public void Dispose()
    {
        if (!mProcess.HasExited)
        {
            mProcess.StandardInput.WriteLine("quit");
            mProcess.StandardInput.Close();
            if (!mProcess.WaitForExit(20000))
            {
                mProcess.Kill();
            }
        }
        mProcess.Dispose();
        if (Directory.Exists(dataPath))
        {
            Directory.Delete(dataPath, true);
        }
    }
}
