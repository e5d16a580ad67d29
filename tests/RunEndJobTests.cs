/*
 * Tests the end of a run: pause, death and Save Me, the session end saved to the profile and
 * reported to a local event server, the end-game window and its count, challenges, and sound.
 * GameDriver runs the game on text commands. Its `look` returns camera headers, each followed by
 * two-space-indented lines placed "at x y [", which Shown, Text, Counters and At turn into values
 * and positions for Tap and Click. Each driven test begins with NewGame for a profile past the
 * tutorials. Direct tests swap Host.persistentDataPath for a temp folder and restore it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// Pause, death and resurrection, the end of a session, the end-game window, challenges and sound.
/// The jobs are played through the host as a player would, in a development build: its profile
/// editor puts a new profile past the tutorials and gives it gems, its pause debug panel makes the
/// runner unkillable for the long runs that complete a challenge, as a tester would do. Sound has no
/// output through the host, so its tests drive the game's SoundSystem in this process.
/// </summary>
public class RunEndJobTests
{
    // ==== Jobs ===============================================================================

    [Fact]
    public void PauseShowsTheRunAndItsButtonsAnswer()
    {
        // Two gem clicks give 20 gems, and the two charge drops take monster charges away for the
        // pause window's refill button to restore.
        using (GameDriver lGame = NewGame(2, 2))
        {
            Tap(lGame, "Button_StartRun_Inactive");
            lGame.Send("wait 3");
            Tap(lGame, "Gui Stats Indicator Pause Button");
            List<string> lPause = Shown(lGame.Look(), "Pause Gui");
            Assert.Contains(lPause, _line => _line.Contains("text \"PAUSED\""));
            // The 16 on the pause window is what the gems are later expected to drop by, from 20
            // to 4, once the refill button has been tapped.
            Assert.Contains(lPause, _line => _line.Contains("text \"16\""));

            Tap(lGame, "Button_New_OrangeWide");
            Tap(lGame, "Button_Music_Off");
            Tap(lGame, "Button_Sound_Off");
            Assert.Contains(lGame.Look(), _line => _line.Contains("Fully charged!"));

            // Continue is tapped with only 0.05 s of waiting, so the measurement starts right at
            // the resume.
            Tap(lGame, "text \"CONTINUE\"", 0, 0.05f);
            int lStart = RunDistance(lGame);
            lGame.Send("wait 0.5");
            int lEased = RunDistance(lGame) - lStart;
            lGame.Send("wait 2");
            lStart = RunDistance(lGame);
            lGame.Send("wait 0.5");
            // The run must ease back in: the distance gained in the first half second after
            // resuming has to be under half of what a half second two seconds later gains.
            Assert.True(lEased * 2 < RunDistance(lGame) - lStart, "no ease-in: " + lEased + " m in the first half second");

            Tap(lGame, "Gui Stats Indicator Pause Button");
            lPause = Shown(lGame.Look(), "Pause Gui");
            // The score shows spaces between digit groups, e.g. "12 345"; they are stripped before
            // parsing. The distance text ends in a rich-text size tag.
            int lScore = int.Parse(Text(lPause, @"^(\d[\d ]*)$").Replace(" ", ""), CultureInfo.InvariantCulture);
            int lDistance = int.Parse(Text(lPause, @"^(\d+) <size=22>M</size> $"), CultureInfo.InvariantCulture);
            Tap(lGame, "text \"MENU\"");
            Tap(lGame, "text \"YES\"");

            // MENU then YES ends the session, and the End Game Window is the screen on top.
            Assert.Contains("camera \"End Game Window\" depth 1", lGame.Look());
            PlayerProfile lProfile = lGame.SavedProfile();
            // The values read off the pause window are expected to be the ones the session end
            // saves.
            Assert.Equal(lScore, lProfile.scoreRecord);
            Assert.Equal(lDistance, (int)lProfile.totalDistance);
            Assert.Equal(20 - 16, lProfile.gems);
            Assert.Equal(5, lProfile.monsterCharges);
            Assert.False(lProfile.audioOptions.musicEnabled);
            Assert.False(lProfile.audioOptions.sfxEnabled);
        }
    }

    [Fact]
    public void DeathOffersSaveMeAndGemsBringTheRunnerBack()
    {
        // One gem click gives 10 gems.
        using (GameDriver lGame = NewGame(1))
        {
            Tap(lGame, "Button_StartRun_Inactive");
            // Left without input, the runner dies within 40 s, and the first Save Me is priced 2.
            List<string> lScreen = Shown(WaitFor(lGame, "SAVE ME", 40), "Resurrection Gui");
            Assert.Contains(lScreen, _line => _line.Contains("text \"2\""));
            // The challenge progress text "a/b" is expected to show a below b.
            Match lChallenge = Regex.Match(Text(lScreen, @"^(\d+/\d+)$"), @"(\d+)/(\d+)");
            Assert.True(int.Parse(lChallenge.Groups[1].Value) < int.Parse(lChallenge.Groups[2].Value));

            Tap(lGame, "text \"SAVE ME\"");
            List<string> lLook = lGame.Look();
            Assert.Contains("camera \"Run Gui\" depth 1", lLook);
            Assert.DoesNotContain("camera \"Resurrection Gui\" depth 1", lLook);
            Assert.Equal(10 - 2, lGame.SavedProfile().gems);

            // A second death in the same run costs 4, twice the first, leaving 10 − 2 − 4 = 4.
            lScreen = Shown(WaitFor(lGame, "SAVE ME", 40), "Resurrection Gui");
            Assert.Contains(lScreen, _line => _line.Contains("text \"4\""));
            Tap(lGame, "text \"SAVE ME\"");
            Assert.Contains("camera \"Run Gui\" depth 1", lGame.Look());
            Assert.Equal(10 - 2 - 4, lGame.SavedProfile().gems);
        }
    }

    [Fact]
    public void SessionEndPutsTheRunInTheProfileAndReportsIt()
    {
        // The local server is started before the online game is built, and both are disposed when
        // the block ends.
        using (LocalServer lServer = new LocalServer())
        using (GameDriver lGame = NewGame(iOnline: true))
        {
            float lTarget = RunUntilAChallengeCompletes(lGame);
            EndFromPause(lGame);

            // The coins the session end reports in the log are compared with the coins saved.
            int lCoins = int.Parse(Regex.Match(string.Join("\n", lGame.log), @"resource Source Coins (\d+) \(Run Session, Session End\)").Groups[1].Value);
            Assert.Contains(lGame.log, _line => _line.Contains("resource Source Keys 1 (Challenge, Completion)"));
            PlayerProfile lProfile = lGame.SavedProfile();
            Assert.Equal(1, lProfile.keys);
            Assert.Equal(lCoins, lProfile.coins);
            Assert.True(lProfile.totalDistance >= lTarget);
            Assert.True(lProfile.scoreRecord > 0);
            Assert.Equal(3, lProfile.challenges.Length);
            // Completing the challenge gave the one key, and the completed challenge is expected
            // to have been replaced, so none is left completed.
            Assert.DoesNotContain(lProfile.challenges, _challenge => _challenge.completed);

            Assert.Contains("camera \"End Game Window\" depth 1", lGame.Look());
            // The contribution is the saved total distance truncated to an int; the game shows the
            // server's acceptance of it.
            lGame.WaitInRealTime("gui box \"Event Server Accepted contribution: " + (int)lProfile.totalDistance + "\"");
            Func<string, bool> lPatched = _line => _line.StartsWith("PATCH /api/Event -> 200") && _line.Contains("\"ContributorValue\":" + (int)lProfile.totalDistance + "}");
            // The server's output can lag behind the game's message, so it is polled up to 50
            // times at 100 ms, about 5 s.
            for (int i = 0; i < 50 && !lServer.output.Any(lPatched); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Contains(lServer.output, _line => lPatched(_line));
        }
    }

    [Fact]
    public void EndGameWindowCountsTheScoreAndTheCardSendsItsKeyToTheCounter()
    {
        using (GameDriver lGame = NewGame())
        {
            // The target followed by a slash, e.g. "500/", starts the completed challenge's
            // progress text.
            string lCompleted = RunUntilAChallengeCompletes(lGame) + "/";
            EndFromPause(lGame);
            // Four seconds let the end-game count finish before anything is read.
            lGame.Send("wait 4");

            PlayerProfile lProfile = lGame.SavedProfile();
            List<string> lWindow = Shown(lGame.Look(), "End Game Window");
            Assert.Contains(lWindow, _line => _line.Contains("text \"NEW RECORD!\""));
            // The record is formatted with a space as the group separator: 12345 becomes "12 345",
            // as the window shows it.
            Assert.Contains(lWindow, _line => _line.Contains("text \"" + lProfile.scoreRecord.ToString("#,0", new NumberFormatInfo { NumberGroupSeparator = " " }) + "\""));
            Assert.Contains(lWindow, _line => _line.Contains("text \"+" + lProfile.coins + "\""));
            // The counters are coins, gems, keys. The challenge's key is expected not to be
            // counted until the card hands it over.
            Assert.Equal("0", Counters(lWindow)[2]);

            Tap(lGame, "Challenge Display PickUp Button");
            lGame.Send("wait 1.5");
            lWindow = Shown(lGame.Look(), "End Game Window");
            // After the pickup, the key counter reads 1, and the completed card's button and
            // progress text are gone.
            Assert.Equal("1", Counters(lWindow)[2]);
            Assert.DoesNotContain(lWindow, _line => _line.Contains("Challenge Display PickUp Button"));
            Assert.DoesNotContain(lWindow, _line => _line.Contains("text \"" + lCompleted));

            Tap(lGame, "Button_Close_Inactive");
            lGame.Send("wait 1");
            Assert.Contains("camera \"Main Window\" depth 1", lGame.Look());
        }
    }

    [Fact]
    public void ChallengesAreThreeOfTheSixKindsCountedInTheRunAndInTotal()
    {
        using (GameDriver lGame = NewGame())
        {
            // The debug Challenges window lists each active challenge as "Challenge_<kind> :
            // <state>", in the profile's order.
            Tap(lGame, "Button_DebugChallanges_Inactive");
            List<string> lRows = lGame.Look().Where(_line => _line.StartsWith("gui box \"Challenge_")).ToList();
            Challenge[] lChallenges = lGame.SavedProfile().challenges;
            Assert.Equal(3, lChallenges.Length);
            for (int i = 0; i < 3; i++)
            {
                Assert.StartsWith("gui box \"" + lChallenges[i].descriptionKey + " : InProgress\"", lRows[i]);
                Assert.Contains(lChallenges[i].targetValue, Targets[lChallenges[i].descriptionKey]);
            }

            string lFirst = lRows[0];
            // Skip redraws the first challenge. It repeats up to 40 times, because a redraw can
            // give the same row text again.
            for (int i = 0; i < 40 && lGame.Look().First(_line => _line.StartsWith("gui box \"Challenge_")) == lFirst; i++)
            {
                Click(lGame, At(lGame.Look(), "gui button \"Skip\"").Value);
            }
            string lShown = lGame.Look().First(_line => _line.StartsWith("gui box \"Challenge_"));
            Assert.NotEqual(lFirst, lShown);
            lChallenges = lGame.SavedProfile().challenges;
            Assert.StartsWith("gui box \"" + lChallenges[0].descriptionKey + " : ", lShown);
            // Skipping gives no key.
            Assert.Equal(0, lGame.SavedProfile().keys);

            Click(lGame, At(lGame.Look(), "gui button \"Back\"").Value);
            lGame.Send("wait 1");
            Tap(lGame, "Button_StartRun_Inactive");
            WaitFor(lGame, "SAVE ME", 40);
            // The menu button on the Resurrection Gui ends the session.
            Tap(lGame, "Gui Resurrection Menu Button");
            int lCoins = int.Parse(Regex.Match(string.Join("\n", lGame.log), @"resource Source Coins (\d+) \(Run Session, Session End\)").Groups[1].Value);
            PlayerProfile lProfile = lGame.SavedProfile();
            foreach (Challenge lChallenge in lProfile.challenges)
            {
                // Expected run value by kind: coins come from the session-end log, obstacles are
                // expected at 0 in a run without input, and the rest use distance. The new profile
                // had no distance before, so totalDistance is this run's distance.
                float lRun = lChallenge.descriptionKey.Contains("Coins") ? lCoins : lChallenge.descriptionKey.Contains("Obstacles") ? 0f : lProfile.totalDistance;
                Assert.Equal(lRun, lChallenge.sessionAccumulatedValue, 2);
                // Only the kinds that keep a total across runs save the run's value; the others
                // save 0.
                Assert.Equal(lChallenge.isShouldSaveAccumulatedValue ? lRun : 0f, lChallenge.savedAccumulatedValue, 2);
            }
        }
    }

    [Fact]
    public void MusicLoopsUntilStoppedAndEveryEffectGroupSounds()
    {
        using (SoundGame lSound = new SoundGame())
        {
            SoundSystem.StartMusic();
            // One frame of a second lets the music start.
            Host.Frame(1f);
            Assert.True(lSound.music.isPlaying);
            Assert.True(lSound.music.loop);
            Assert.Equal("Music_Run_01", lSound.music.clip.name);
            SoundSystem.StopMusic();
            Assert.False(lSound.music.isPlaying);

            foreach (string lGroup in new[] { "CharacterShout_Man_Jump", "CharacterShout_Man_Land", "CharacterFX_Slide", "Boost_Magnet", "Boost_Shield",
                "MonsterGrawl", "MonsterTapGrawl", "MonsterTapSuperGrawl", "Enviroment_ObstacleBreak" })
            {
                // Each group must sound at once and be silent again after a one-second frame.
                SoundSystem.PlayAudioClipGroup(lGroup);
                Assert.True(lSound.effects.isPlaying, lGroup + " is silent");
                Host.Frame(1f);
                Assert.False(lSound.effects.isPlaying);
            }
        }
    }

    // ==== Rules ==============================================================================

    [Fact]
    public void ShortOfGemsTheStoreOffersAPackAnsweredUnpaidAndCloseEndsTheSession()
    {
        // No gem clicks, so the profile has 0 gems and cannot pay for Save Me.
        using (LocalServer lServer = new LocalServer())
        using (GameDriver lGame = NewGame(iOnline: true))
        {
            Tap(lGame, "Button_StartRun_Inactive");
            WaitFor(lGame, "SAVE ME", 40);
            Tap(lGame, "text \"SAVE ME\"");
            List<string> lLook = lGame.Look();
            // Save Me without the gems opens the store's gem pack offer with its price.
            Assert.Contains(lLook, _line => _line.Contains("text \"Purchase Handful of Gems\\n50 Gems\""));
            Assert.Contains(lLook, _line => _line.Contains("text \"0.99$\""));

            Tap(lGame, "Button_New_Blue");
            // With the server, the purchase is answered but left unpaid, as the log shows.
            Assert.Contains(lGame.log, _line => _line.Contains("InApp purchase of gems_small not made: Unpaid"));
            lLook = lGame.Look();
            Assert.Contains("camera \"Resurrection Gui\" depth 1", lLook);
            // The offer closes, the game stays on the Resurrection Gui, and no gems are added.
            Assert.DoesNotContain(lLook, _line => _line.Contains("Button_New_Blue"));
            Assert.Equal(0, lGame.SavedProfile().gems);

            Tap(lGame, "Gui Resurrection Menu Button");
            lGame.Send("wait 0.5");
            Assert.Contains("camera \"End Game Window\" depth 1", lGame.Look());
        }
    }

    [Fact]
    public void TheTimerEndsTheSessionAndARecordThatStandsGetsNoBanner()
    {
        using (GameDriver lGame = NewGame())
        {
            Tap(lGame, "Button_StartRun_Inactive");
            WaitFor(lGame, "SAVE ME", 40);
            // With no input after death, the Resurrection Gui is expected to end the session on
            // its own within 15 s.
            WaitFor(lGame, "camera \"End Game Window\"", 15);
            lGame.Send("wait 4");
            // The first session on a new profile sets a record, so the banner shows.
            Assert.Contains(lGame.Look(), _line => _line.Contains("NEW RECORD!"));
            int lRecord = lGame.SavedProfile().scoreRecord;

            // Ended at once, before any distance or coin, the second run cannot beat the first.
            Tap(lGame, "Button_StartRun_Inactive", 0, 0.05f);
            EndFromPause(lGame);
            lGame.Send("wait 4");
            Assert.Contains("camera \"End Game Window\" depth 1", lGame.Look());
            Assert.DoesNotContain(lGame.Look(), _line => _line.Contains("NEW RECORD!"));
            Assert.Equal(lRecord, lGame.SavedProfile().scoreRecord);
        }
    }

    [Fact]
    public void TwoQuickTapsSpeedUpTheCount()
    {
        using (GameDriver lGame = NewGame())
        {
            // The same steps run twice, first without and then with the quick taps, so the taps
            // are the only difference.
            foreach (bool lQuickTaps in new[] { false, true })
            {
                Tap(lGame, "Button_StartRun_Inactive");
                lGame.Send("wait 2");
                EndFromPause(lGame);
                if (lQuickTaps)
                {
                    // Two taps in quick succession on the end-game window.
                    lGame.Send("tap 600 1000");
                    lGame.Send("tap 600 1000");
                }
                lGame.Send("wait 1.2");
                // After 1.2 s, only the sped-up count is expected to have finished and brought in
                // the start button.
                Assert.Equal(lQuickTaps, Shown(lGame.Look(), "End Game Window").Any(_line => _line.Contains("Button_StartRun_Inactive")));
                // Lets the slower count finish, so the start button is there for the next round's
                // Tap.
                lGame.Send("wait 3");
            }
        }
    }

    [Fact]
    public void StartCollectsTheKeyLeftOnItsCardBeforeTheRun()
    {
        using (GameDriver lGame = NewGame())
        {
            RunUntilAChallengeCompletes(lGame);
            EndFromPause(lGame);
            lGame.Send("wait 4");
            // The key is still waiting on its card.
            Assert.Contains(lGame.Look(), _line => _line.Contains("Challenge Display PickUp Button"));

            // Start is expected to collect the key first: the window stays but the card's button
            // goes, and the run begins within 2 s.
            Tap(lGame, "Button_StartRun_Inactive");
            List<string> lWindow = Shown(lGame.Look(), "End Game Window");
            Assert.NotEmpty(lWindow);
            Assert.DoesNotContain(lWindow, _line => _line.Contains("Challenge Display PickUp Button"));
            lGame.Send("wait 2");
            Assert.Contains("camera \"Run Gui\" depth 1", lGame.Look());
        }
    }

    [Fact]
    public void EachKindCountsItsRunOrAddsToItsSavedTotal()
    {
        SessionStats lRun = new SessionStats(1, 0);
        lRun.Record(SessionStats.RecordTarget.Coins, 120f);
        lRun.Record(SessionStats.RecordTarget.Distance, 300f);
        for (int i = 0; i < 3; i++)
        {
            lRun.Record(SessionStats.RecordTarget.DestroyedObstacles, 1f);
        }
        Challenge[] lChallenges =
        {
            new CollectCoinsInARunChallenge(300), new CollectCoinsChallenge(1500) { savedAccumulatedValue = 1400f },
            new RunDistanceInARunChallenge(500f), new RunDistanceChallenge(2500f) { savedAccumulatedValue = 100f },
            new DestroyObstacelsInARun(8), new DestroyObstacels(30) { savedAccumulatedValue = 28f }
        };

        // Worked: coins total 1400 + 120 = 1520 ≥ 1500 completes, and coins in a run 120 < 300
        // does not. Both distance kinds read 600 from this SessionStats: 600 ≥ 500 in a run
        // completes, and 100 + 600 = 700 < 2500 does not. Obstacles: 3 < 8 does not complete, and
        // 28 + 3 = 31 ≥ 30 does.
        bool[] lCompleted = lChallenges.Select(_challenge => _challenge.CheckCompletion(lRun, Challenge.ComplitionCheckType.OnSessionEnd)).ToArray();

        Assert.Equal(new[] { 120f, 1520f, 600f, 700f, 3f, 31f }, lChallenges.Select(_challenge => _challenge.sessionAccumulatedValue));
        Assert.Equal(new[] { false, true, true, false, false, true }, lCompleted);
        // valueText shows 1500/1500 for 1520, so the shown value stops at the target.
        Assert.Equal(new[] { "120/300", "1500/1500" }, lChallenges.Take(2).Select(_challenge => _challenge.valueText));
    }

    [Fact]
    public void EachCompletedChallengeGivesAKeyAndIsReplacedWhileASkipGivesNone()
    {
        string lPrevious = Host.persistentDataPath;
        // The profile is written under persistentDataPath, so a temp folder keeps it apart; the
        // finally block deletes it and restores the path.
        Host.persistentDataPath = Path.Combine(Path.GetTempPath(), "RunEndJobTests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Host.persistentDataPath);
        try
        {
            ProfileManager.Initialize(null);
            ChallengeController lController = new ChallengeController();
            // Validation fills activeChallenges; three are expected.
            Assert.True(lController.ValidateChallenges());
            Challenge[] lBefore = lController.activeChallenges.ToArray();
            lBefore[0].completed = true;
            lBefore[2].completed = true;
            lBefore[1].sessionAccumulatedValue = 7f;

            // Completed challenges are processed before progress is saved.
            lController.ProcessCompletedChallenges();
            lController.SaveChallengesProgression();

            // Two completed challenges give two keys and are replaced by new objects, while the
            // unfinished one stays the same object.
            Assert.Equal(2, ProfileManager.profile.keys);
            Assert.NotSame(lBefore[0], lController.activeChallenges[0]);
            Assert.Same(lBefore[1], lController.activeChallenges[1]);
            Assert.NotSame(lBefore[2], lController.activeChallenges[2]);
            Assert.DoesNotContain(lController.activeChallenges, _challenge => _challenge.completed);
            // The saved value depends on the kind: 7 for kinds that keep a total, otherwise 0.
            Assert.Equal(lBefore[1].isShouldSaveAccumulatedValue ? 7f : 0f, lBefore[1].savedAccumulatedValue);

            // A skip replaces the challenge but adds no key.
            lController.SkipChallenge(1);
            Assert.NotSame(lBefore[1], lController.activeChallenges[1]);
            Assert.Equal(2, ProfileManager.profile.keys);
            // Saving writes Profile/PlayerProfile.zrs under the temp folder.
            Assert.True(File.Exists(Path.Combine(Host.persistentDataPath, "Profile", "PlayerProfile.zrs")));
        }
        finally
        {
            Directory.Delete(Host.persistentDataPath, true);
            Host.persistentDataPath = lPrevious;
        }
    }

    [Fact]
    public void TheAudioOptionsStopTheMusicAndMuteTheEffects()
    {
        using (SoundGame lSound = new SoundGame())
        {
            SoundSystem.StartMusic();
            // Turning the option off stops the playing music at once.
            ProfileManager.profile.audioOptions.musicEnabled = false;
            Assert.False(lSound.music.isPlaying);
            // StartMusic does nothing while the option is off.
            SoundSystem.StartMusic();
            Assert.False(lSound.music.isPlaying);
            // Outside a run, switching music back on waits for the next run to start it.
            ProfileManager.profile.audioOptions.musicEnabled = true;
            Assert.False(lSound.music.isPlaying);

            // With effects off, a group plays silently; turning them back on makes the same group
            // sound.
            ProfileManager.profile.audioOptions.sfxEnabled = false;
            SoundSystem.PlayAudioClipGroup("CharacterShout_Man_Jump");
            Assert.False(lSound.effects.isPlaying);
            ProfileManager.profile.audioOptions.sfxEnabled = true;
            SoundSystem.PlayAudioClipGroup("CharacterShout_Man_Jump");
            Assert.True(lSound.effects.isPlaying);
        }
    }

    // ==== Helpers ============================================================================

    /// <summary>The targets each kind of challenge is given.</summary>
    private static readonly Dictionary<string, float[]> Targets = new Dictionary<string, float[]>
    {
        { "Challenge_CollectCoinsInARun", new float[] { 300, 400, 500 } },
        { "Challenge_CollectCoinsTotal", new float[] { 1500, 2000 } },
        { "Challenge_RunTotal", Enumerable.Range(5, 5).Select(_step => _step * 500f).ToArray() },
        { "Challenge_RunTotalInARun", Enumerable.Range(5, 15).Select(_step => _step * 100f).ToArray() },
        { "Challenge_DestroyObstacles", Enumerable.Range(30, 20).Select(_count => (float)_count).ToArray() },
        { "Challenge_DestroyObstaclesInARun", Enumerable.Range(8, 7).Select(_count => (float)_count).ToArray() }
    };

    /// <summary>
    /// A development build with a new profile set past the tutorials in the profile editor, which
    /// also adds iGemClicks times 10 gems and takes iChargeDrops monster charges away.
    /// </summary>
    private static GameDriver NewGame(int iGemClicks = 0, int iChargeDrops = 0, bool iOnline = false)
    {
        // The development flag is what adds the debug buttons; three seconds let the game reach
        // its main window.
        GameDriver lGame = new GameDriver(null, "--development");
        lGame.Send("wait 3");
        // For online tests, the network debug window is opened, and the setup waits in real time
        // until it shows event data.
        if (iOnline)
        {
            Tap(lGame, "Button_DebugNetwork_Inactive");
            lGame.WaitInRealTime("gui box \"Event Data:");
            Click(lGame, At(lGame.Look(), "gui button \"Back\"").Value);
            lGame.Send("wait 1");
        }
        // Index 1 taps the second Button_DebugNetwork_Inactive on screen, which opens the profile
        // editor.
        Tap(lGame, "Button_DebugNetwork_Inactive", 1);
        List<string> lEditor = lGame.Look();
        // The tutorial control is the first positioned line after the "Tutorial State:" label;
        // three clicks take it to Completed, which the last check confirms.
        Vector2 lTutorial = At(lEditor.Skip(lEditor.FindIndex(_line => _line.StartsWith("gui button \"Tutorial State:")) + 1).ToList(), "\" at ").Value;
        for (int i = 0; i < 3; i++)
        {
            Click(lGame, lTutorial);
        }
        for (int i = 0; i < iGemClicks; i++)
        {
            // Positions come from the single look taken when the editor opened, so they rely on
            // the layout not moving as values change.
            Click(lGame, At(lEditor.Skip(lEditor.FindIndex(_line => _line.Contains(" Gems: "))).ToList(), "gui button \" + \"").Value);
        }
        for (int i = 0; i < iChargeDrops; i++)
        {
            Click(lGame, At(lEditor.Skip(lEditor.FindIndex(_line => _line.Contains(" Monster Charges: "))).ToList(), "gui button \" - \"").Value);
        }
        // The profile is saved before leaving, and the saved profile is what the final check
        // reads.
        Click(lGame, At(lEditor, "gui button \"Save Profile\"").Value);
        Click(lGame, At(lEditor, "gui button \"Back\"").Value);
        lGame.Send("wait 1");
        Assert.Equal(TutorialController.TutorialState.Completed, lGame.SavedProfile().tutorialState);
        return lGame;
    }

    /// <summary>
    /// Skips challenges in the debug Challenges window until exactly one is a distance in one run
    /// and none is coins in one run (the three are drawn at random, and a long run may complete
    /// those too), then runs unkillable past its target. Returns the target; the run is left going.
    /// </summary>
    private static float RunUntilAChallengeCompletes(GameDriver iGame)
    {
        Tap(iGame, "Button_DebugChallanges_Inactive");
        for (int i = 0; i < 60; i++)
        {
            List<string> lRows = iGame.Look().Where(_line => _line.StartsWith("gui box \"Challenge_")).ToList();
            int lDistance = lRows.FindIndex(_row => _row.StartsWith("gui box \"Challenge_RunTotalInARun "));
            // With no distance row yet, row 0 is skipped to redraw it. Otherwise the row to skip
            // is the first coins-in-a-run row or a distance row after the first, and -1 if neither
            // is left. For example, [RunTotal, RunTotalInARun, CollectCoinsInARun] skips 2, and
            // [RunTotalInARun, RunTotal, DestroyObstacles] stops.
            int lSkip = lDistance < 0 ? 0 : Enumerable.Range(0, lRows.Count).Where(_row => lRows[_row].StartsWith("gui box \"Challenge_CollectCoinsInARun ")
                || _row > lDistance && lRows[_row].StartsWith("gui box \"Challenge_RunTotalInARun ")).DefaultIfEmpty(-1).First();
            if (lSkip < 0)
            {
                break;
            }
            // The n-th Skip button belongs to the n-th row.
            Click(iGame, At(iGame.Look(), "gui button \"Skip\"", lSkip).Value);
        }
        Click(iGame, At(iGame.Look(), "gui button \"Back\"").Value);
        iGame.Send("wait 1");
        float lTarget = iGame.SavedProfile().challenges.First(_challenge => _challenge.descriptionKey == "Challenge_RunTotalInARun").targetValue;

        Tap(iGame, "Button_StartRun_Inactive");
        iGame.Send("wait 1");
        Tap(iGame, "Gui Stats Indicator Pause Button");
        Tap(iGame, "Button_Debug_Inactive");
        List<string> lPanel = iGame.Look();
        foreach (string lToggle in new[] { "AutoTurn:", "UnKillable:" })
        {
            // Each toggle is the first positioned line after its label.
            Click(iGame, At(lPanel.Skip(lPanel.FindIndex(_line => _line.StartsWith("gui button \"" + lToggle)) + 1).ToList(), "\" at ").Value);
        }
        Click(iGame, At(iGame.Look(), "gui button \"Resume\"").Value);
        // Waits in 5 s steps, at most 60 times, until the run is 2 m past the target.
        for (int i = 0; i < 60 && RunDistance(iGame) < lTarget + 2; i++)
        {
            iGame.Send("wait 5");
        }
        return lTarget;
    }

    private static void EndFromPause(GameDriver iGame)
    {
        Tap(iGame, "Gui Stats Indicator Pause Button");
        Tap(iGame, "text \"MENU\"");
        Tap(iGame, "text \"YES\"");
    }

    /// <summary>The run screen's distance in metres.</summary>
    private static int RunDistance(GameDriver iGame)
    {
        // The run screen shows its distance as "<n>m".
        return int.Parse(Text(Shown(iGame.Look(), "Run Gui"), @"^(\d+)m$"), CultureInfo.InvariantCulture);
    }

    /// <summary>What `look` shows under the camera named iCamera.</summary>
    private static List<string> Shown(List<string> iLook, string iCamera)
    {
        // Returns an empty list when the camera is absent, and stops at the first unindented line,
        // which is the next camera header.
        return iLook.SkipWhile(_line => !_line.StartsWith("camera \"" + iCamera + "\"")).Skip(1).TakeWhile(_line => _line.StartsWith("  ")).ToList();
    }

    /// <summary>The first group of iPattern in the first text that matches it.</summary>
    private static string Text(List<string> iShown, string iPattern)
    {
        foreach (string lLine in iShown)
        {
            // Only text entries count, and iPattern is matched against their quoted content.
            Match lText = Regex.Match(lLine, "^  text \"(.*)\" at ");
            Match lMatch = lText.Success ? Regex.Match(lText.Groups[1].Value, iPattern) : Match.Empty;
            if (lMatch.Success)
            {
                return lMatch.Groups[1].Value;
            }
        }
        // Assert.Fail throws, so the null return is never reached.
        Assert.Fail("no text " + iPattern + " in\n" + string.Join("\n", iShown));
        return null;
    }

    /// <summary>The resource counters at the top of a menu window: coins, gems, keys.</summary>
    private static List<string> Counters(List<string> iShown)
    {
        // Keeps the number texts at y 1220 and sorts them left to right by x.
        return iShown.Select(_line => Regex.Match(_line, "^  text \"(\\d+)\" at (\\d+) 1220 ")).Where(_match => _match.Success)
            .OrderBy(_match => int.Parse(_match.Groups[2].Value)).Select(_match => _match.Groups[1].Value).ToList();
    }

    private static Vector2? At(List<string> iLook, string iName, int iIndex = 0)
    {
        // Only lines carrying a position qualify; iIndex picks the n-th of them, and the result is
        // null when there are fewer.
        string lLine = iLook.Where(_line => _line.Contains(iName) && _line.Contains(" at ")).ElementAtOrDefault(iIndex);
        if (lLine == null)
        {
            return null;
        }
        // Coordinates are whole numbers, possibly negative, just before " [".
        Match lMatch = Regex.Match(lLine, @" at (-?\d+) (-?\d+) \[");
        return new Vector2(float.Parse(lMatch.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(lMatch.Groups[2].Value, CultureInfo.InvariantCulture));
    }

    /// <summary>Taps what `look` shows under iName and lets iWait seconds pass.</summary>
    private static void Tap(GameDriver iGame, string iName, int iIndex = 0, float iWait = 0.5f)
    {
        List<string> lLook = iGame.Look();
        Vector2? lAt = At(lLook, iName, iIndex);
        // On failure the message includes the whole look.
        Assert.True(lAt.HasValue, iName + " is not on screen:\n" + string.Join("\n", lLook));
        iGame.Send(string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", lAt.Value.x, lAt.Value.y));
        iGame.Send(string.Format(CultureInfo.InvariantCulture, "wait {0}", iWait));
    }

    /// <summary>Clicks an IMGUI control; one more frame lets it draw what the click changed.</summary>
    private static void Click(GameDriver iGame, Vector2 iAt)
    {
        iGame.Send(string.Format(CultureInfo.InvariantCulture, "click {0} {1}", iAt.x, iAt.y));
        iGame.Send("wait 0.02");
    }

    /// <summary>Lets the game run in half seconds until `look` shows iText; returns that look.</summary>
    private static List<string> WaitFor(GameDriver iGame, string iText, float iSeconds)
    {
        // Polls every 0.5 s of game time; 40 s allows 81 looks, from 0 through 40 inclusive.
        for (float lWaited = 0f; lWaited <= iSeconds; lWaited += 0.5f)
        {
            List<string> lLook = iGame.Look();
            if (lLook.Any(_line => _line.Contains(iText)))
            {
                return lLook;
            }
            iGame.Send("wait 0.5");
        }
        Assert.Fail(iText + " did not show in " + iSeconds + " s");
        return null;
    }

    /// <summary>
    /// The game's sound in this process: the sound database read from the resources, a new profile
    /// and SoundSystem started on it; shut down again when disposed.
    /// </summary>
    private sealed class SoundGame : IDisposable
    {
        /// <summary>
        /// Captured before the constructor overwrites it.
        /// </summary>
        private readonly string mPreviousData = Host.persistentDataPath;

        public readonly AudioSource music;
        public readonly AudioSource effects;

        public SoundGame()
        {
            // Set before ProfileManager.Initialize, so the new profile lives in the temp folder.
            Host.persistentDataPath = Path.Combine(Path.GetTempPath(), "RunEndJobTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Host.persistentDataPath);
            Database.Sound.Initialize();
            ProfileManager.Initialize(null);
            // Comes after the sound database and the profile. The Music Source and SoundSystem
            // objects are looked up only after it runs.
            SoundSystem.Initialize(new GameManager());
            music = GameObject.Find("Music Source").GetComponent<AudioSource>();
            effects = GameObject.Find("SoundSystem").GetComponent<AudioSource>();
        }

        public void Dispose()
        {
            SoundSystem.Shutdown();
            // One frame passes after the shutdown, before the folder is deleted and the path
            // restored.
            Host.Frame(1f / 60f);
            Directory.Delete(Host.persistentDataPath, true);
            Host.persistentDataPath = mPreviousData;
        }
    }
}
