using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("BootedGameLast", "tests")]

/// <summary>
/// The game booted in this process as the host program boots it (example/Program.cs): a
/// development build whose one object holds RootGameScript, run by frames of 1/60 s, on a new
/// profile put past the tutorials, online with the event server stand-in. The game's statics allow one boot a process, so the tests of the
/// collection "Booted game" all play on it, one at a time, each from the main menu and back to it.
/// </summary>
public static class BootedGame
{
    public const string Collection = "Booted game";
    private const float FrameTime = 1f / 60f;

    /// <summary>The event server stand-in the booted game is online with, from its start.</summary>
    public static readonly LocalServer server = new LocalServer();

    static BootedGame()
    {
        AppDomain.CurrentDomain.ProcessExit += (iSender, iArgs) => server.Dispose();
        string lData = Path.Combine(Path.GetTempPath(), "zr-booted-" + Guid.NewGuid().ToString("N"));
        Host.developmentBuild = true;
        Host.persistentDataPath = lData;
        Directory.CreateDirectory(lData);
        AppDomain.CurrentDomain.ProcessExit += (iSender, iArgs) => Directory.Delete(lData, true);
        new GameObject("Root").AddComponent<RootGameScript>();
        Play(3f);
        ProfileManager.profile.tutorialState = TutorialController.TutorialState.Completed;
        // The pause screen's debug control, kept for every run: obstacles and the road's end stop
        // the runner instead of knocking him out.
        PlayerPrefs.SetInt("Debug Gui UnKillable", 1);
    }

    public static void Play(float iSeconds)
    {
        for (int i = (int)Math.Round(iSeconds / FrameTime); i > 0; i--)
        {
            Host.Frame(FrameTime);
        }
    }

    /// <summary>Plays frame by frame until iDone holds; fails the test when iSeconds pass first.</summary>
    public static void PlayUntil(Func<bool> iDone, float iSeconds, string iWhat)
    {
        PlayUntil(iDone, iSeconds, () => iWhat);
    }

    /// <summary>Plays on as real time passes until iDone holds, for what comes over the network; fails the test after 20 s.</summary>
    public static void WaitInRealTime(Func<bool> iDone, string iWhat)
    {
        Stopwatch lClock = Stopwatch.StartNew();
        while (!iDone())
        {
            Assert.True(lClock.Elapsed.TotalSeconds < 20, "Waited 20 s in vain for " + iWhat);
            Play(0.1f);
            Thread.Sleep(20);
        }
    }

    private static void PlayUntil(Func<bool> iDone, float iSeconds, Func<string> iWhat)
    {
        for (float lTime = 0f; !iDone(); lTime += FrameTime)
        {
            Assert.True(lTime < iSeconds, "Waited " + iSeconds + " s in vain for " + iWhat());
            Host.Frame(FrameTime);
        }
    }

    /// <summary>A finger down at iAt, moved by iMove over six frames (a swipe) or not at all (a tap), then up, as the host's tap and swipe.</summary>
    public static void Touch(Vector2 iAt, Vector2 iMove)
    {
        Host.AddTouch(0, iAt, TouchPhase.Began);
        Host.Frame(FrameTime);
        for (int i = 1; iMove != Vector2.zero && i <= 6; i++)
        {
            Host.AddTouch(0, iAt + iMove * (i / 6f), TouchPhase.Moved);
            Host.Frame(FrameTime);
        }
        Host.AddTouch(0, iAt + iMove, TouchPhase.Ended);
        Host.Frame(FrameTime);
    }

    /// <summary>Taps what a camera shows named or reading iName, once it shows it; fails the test when it does not within 10 s.</summary>
    public static void Tap(string iName)
    {
        PlayUntil(() => Shows(iName), 10f, () => iName + " on screen (there is: " + string.Join(", ", Shown().Select(_element => _element.text ?? _element.name)) + ")");
        Rect lRect = Shown().First(_element => _element.name == iName || _element.text == iName).rect;
        Touch(new Vector2(lRect.x + lRect.width / 2f, lRect.y + lRect.height / 2f), Vector2.zero);
    }

    /// <summary>Lays a pickup where the runner runs, as the path designer lays them, and plays on until he has it.</summary>
    public static void Collect(PickUp.Type iType)
    {
        CommonObjects.pickupManager.Spawn(new PickupSpawn(iType, PickupSpawn.Lane.Middle, 0f, 0.3f, 0f), CommonObjects.runnerController.avatarPosition + Vector3.up * 0.3f);
        Play(0.2f);
    }

    private static bool Shows(string iName)
    {
        return Shown().Any(_element => _element.name == iName || _element.text == iName);
    }

    private static Host.SceneElement[] Shown()
    {
        return Camera.allCameras.SelectMany(_camera => Host.SceneElements(_camera)).ToArray();
    }

    /// <summary>From the main menu into a run; a run that a failed test left going is ended first.</summary>
    public static RoadRunner StartRun()
    {
        if (Shows("Gui Stats Indicator Pause Button"))
        {
            EndRun();
        }
        Tap("Button_StartRun_Inactive");
        Play(1f);
        return CommonObjects.runnerController;
    }

    /// <summary>From the run through the pause screen and the end-game window back to the main menu.</summary>
    public static void EndRun()
    {
        foreach (string lStep in new[] { "Gui Stats Indicator Pause Button", "MENU", "YES", "Button_Close_Inactive" })
        {
            Tap(lStep);
        }
        Play(1f);
    }
}

/// <summary>Runs the booted game's collection after all others, whose in-process tests set up the game's statics their own way.</summary>
public class BootedGameLast : ITestCollectionOrderer
{
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> iCollections)
    {
        return iCollections.OrderBy(_collection => _collection.DisplayName == BootedGame.Collection).ThenBy(_collection => _collection.UniqueID);
    }
}
