using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// The tutorial played through the host as a player would: a new profile's controls tutorial,
/// the resurrection tutorial at the first death after it, the monster tutorial, and a run after
/// them all; then the rules they rest on: time held until the right swipe, a death rewinding to
/// the last restore point, and a run ended during a hold not freezing the next one.
/// </summary>
public class TutorialJobTests
{
    /// <summary>The gesture hints the controls tutorial shows, each with the swipe it asks for.</summary>
    private static readonly string[][] Hints =
    {
        new[] { "\"Swipe Up\"", "up" },
        new[] { "\"Swipe Down\"", "down" },
        new[] { "\"Swipe left\"", "left" },
        new[] { "\"Swipe right\"", "right" }
    };

    // ==== Jobs ===============================================================================

    [Fact]
    public void ControlsTutorialPlayedThroughAdvancesTheSavedState()
    {
        using (GameDriver lGame = new GameDriver())
        {
            StartRun(lGame);

            // A message stays its 4 seconds.
            Assert.NotNull(PlayUntil(lGame, "Lets Do This!", 20));
            lGame.Send("wait 3");
            Assert.Contains(lGame.Look(), iLine => iLine.Contains("Lets Do This!"));
            // The monster button waits for the monster tutorial.
            Assert.Null(lGame.Find("Monster Button"));

            Assert.NotNull(PlayUntil(lGame, "Controls Tutorial", 200, true));
            EndRunFromPause(lGame);

            Assert.Equal(TutorialController.TutorialState.Resurrection, lGame.SavedProfile().tutorialState);
            AssertNoErrors(lGame);
        }
    }

    [Fact]
    public void FirstDeathAfterTheControlsTutorialShowsTheResurrectionTutorial()
    {
        using (GameDriver lGame = new GameDriver())
        {
            StartRun(lGame);
            SkipToResurrectionTutorial(lGame);

            lGame.Tap("\"OK\"");
            lGame.Send("wait 1");
            Assert.DoesNotContain(lGame.Look(), iLine => iLine.Contains("Resurrection Tutorial"));
            // No gems to resurrect: the countdown ends the session, which saves the profile.
            Assert.NotNull(PlayUntil(lGame, "End Game Window", 30));

            Assert.Equal(TutorialController.TutorialState.Monster, lGame.SavedProfile().tutorialState);
            AssertNoErrors(lGame);
        }
    }

    [Fact]
    public void MonsterTutorialRunsToCompletion()
    {
        using (GameDriver lGame = new GameDriver())
        {
            StartRun(lGame);
            SkipToResurrectionTutorial(lGame);
            lGame.Tap("\"OK\"");
            Assert.NotNull(PlayUntil(lGame, "Button_StartRun", 30));

            PlayMonsterTutorial(lGame);

            Assert.Equal(TutorialController.TutorialState.Completed, lGame.SavedProfile().tutorialState);
            AssertNoErrors(lGame);
        }
    }

    [Fact]
    public void RunAfterTheTutorialsCountsDistance()
    {
        using (GameDriver lGame = new GameDriver())
        {
            StartRun(lGame);
            SkipToResurrectionTutorial(lGame);
            lGame.Tap("\"OK\"");
            Assert.NotNull(PlayUntil(lGame, "Button_StartRun", 30));
            PlayMonsterTutorial(lGame);
            Assert.NotNull(PlayUntil(lGame, "Button_StartRun", 30));

            StartRun(lGame);
            lGame.Send("wait 4");
            List<string> lLook = lGame.Look();

            // The tutorial keeps the distance at 0m; a normal run counts it.
            Match lDistance = Regex.Match(string.Join("\n", lLook), "text \"(\\d+)m\"");
            Assert.True(lDistance.Success);
            Assert.True(int.Parse(lDistance.Groups[1].Value) > 0);
            Assert.DoesNotContain(lLook, iLine => iLine.Contains("\"Skip\""));
            Assert.NotNull(lGame.Find("Monster Button"));
            AssertNoErrors(lGame);
        }
    }

    // ==== Rules ==============================================================================

    [Fact]
    public void TimeHoldsAtTheJumpUntilTheJumpSwipe()
    {
        using (GameDriver lGame = new GameDriver())
        {
            StartRun(lGame);
            Assert.NotNull(PlayUntil(lGame, "Lets try this", 60, true));
            Assert.NotNull(PlayUntil(lGame, "\"Swipe Up\"", 30));
            lGame.Send("wait 1");
            Vector2 lHeld = lGame.Find("Wide Boxes").Value;

            // A wrong swipe, or a pause and its continue, leaves the runner where time stopped it.
            lGame.Send("swipe down");
            lGame.Send("wait 3");
            Assert.Equal(lHeld.y, lGame.Find("Wide Boxes").Value.y);
            lGame.Tap("Pause Button");
            lGame.Send("wait 1");
            lGame.Tap("CONTINUE");
            lGame.Send("wait 3");
            Assert.Equal(lHeld.y, lGame.Find("Wide Boxes").Value.y);

            lGame.Send("swipe up");
            lGame.Send("wait 1");
            Assert.NotEqual(lHeld.y, lGame.Find("Wide Boxes").Value.y);
            AssertNoErrors(lGame);
        }
    }

    [Fact]
    public void DeathInTheControlsTutorialRewindsToTheLastRestorePoint()
    {
        using (GameDriver lGame = new GameDriver())
        {
            StartRun(lGame);
            Assert.NotNull(PlayUntil(lGame, "Now Slide", 120, true));
            Assert.NotNull(PlayUntil(lGame, "\"Swipe Down\"", 30));
            lGame.Send("wait 1");

            // A jump right after the slide that lets time go runs into the barrier.
            lGame.Send("swipe down");
            lGame.Send("wait 0.1");
            lGame.Send("swipe up");
            Assert.NotNull(PlayUntil(lGame, "Git gud", 10));

            // Back at the restore point before the jumps, both jumps come again before their
            // closing message.
            int lJumps = 0;
            bool lShown = true;
            for (int i = 0; i < 120 && !lGame.Look().Any(iLine => iLine.Contains("You are a champion")); i++)
            {
                bool lHint = lGame.Look().Any(iLine => iLine.Contains("\"Swipe Up\""));
                if (lHint && !lShown)
                {
                    lJumps++;
                    lGame.Send("wait 1");
                    lGame.Send("swipe up");
                }
                lShown = lHint;
                lGame.Send("wait 0.5");
            }
            Assert.Equal(2, lJumps);
            AssertNoErrors(lGame);
        }
    }

    [Fact]
    public void RunEndedDuringAHoldDoesNotFreezeTheNextRun()
    {
        using (GameDriver lGame = new GameDriver())
        {
            StartRun(lGame);
            Assert.NotNull(PlayUntil(lGame, "Lets try this", 60, true));
            Assert.NotNull(PlayUntil(lGame, "\"Swipe Up\"", 30));
            lGame.Send("wait 1");
            EndRunFromPause(lGame);
            Assert.NotNull(PlayUntil(lGame, "Button_StartRun", 30));

            StartRun(lGame);
            // The skip button is laid on the first tiles the runner reaches.
            Assert.NotNull(PlayUntil(lGame, "\"Skip\"", 10));
        }
    }

    // ==== Helpers ============================================================================

    private static void StartRun(GameDriver iGame)
    {
        iGame.Send("wait 3");
        iGame.Tap("Button_StartRun");
    }

    /// <summary>
    /// Plays on half a second at a time until a look shows iText, and returns that look; null when
    /// iSeconds pass first. With iReact, each gesture hint gets its swipe a second after it shows.
    /// </summary>
    private static List<string> PlayUntil(GameDriver iGame, string iText, float iSeconds, bool iReact = false)
    {
        HashSet<string> lAnswered = new HashSet<string>();
        for (float lTime = 0f; lTime < iSeconds; lTime += 0.5f)
        {
            iGame.Send("wait 0.5");
            List<string> lLook = iGame.Look();
            if (lLook.Any(iLine => iLine.Contains(iText)))
            {
                return lLook;
            }
            if (!iReact)
            {
                continue;
            }
            HashSet<string> lShown = new HashSet<string>();
            foreach (string[] lHint in Hints.Where(iHint => lLook.Any(iLine => iLine.Contains(iHint[0]))))
            {
                lShown.Add(lHint[0]);
                if (!lAnswered.Contains(lHint[0]))
                {
                    iGame.Send("wait 1");
                    iGame.Send("swipe " + lHint[1]);
                }
            }
            lAnswered = lShown;
        }
        return null;
    }

    /// <summary>
    /// Skips the controls tutorial; the forest exit it leads to says the tutorial is completed, and
    /// the runner then dies on the forest jump.
    /// </summary>
    private static void SkipToResurrectionTutorial(GameDriver iGame)
    {
        Assert.NotNull(PlayUntil(iGame, "\"Skip\"", 20));
        iGame.Tap("\"Skip\"");
        Assert.NotNull(PlayUntil(iGame, "Controls Tutorial\\nCompleted", 10));
        Assert.NotNull(PlayUntil(iGame, "Resurrection Tutorial", 60));
    }

    /// <summary>
    /// From the end game window: the monster tutorial's run, its held time released by turning
    /// into the monster (three taps fill the charge, a fourth touch goes on), then the run to its
    /// end.
    /// </summary>
    private static void PlayMonsterTutorial(GameDriver iGame)
    {
        StartRun(iGame);
        Assert.NotNull(PlayUntil(iGame, "\"Tap\"", 30));
        for (int i = 0; i < 4; i++)
        {
            iGame.Tap("Monster Button");
            iGame.Send("wait 0.1");
        }
        Assert.NotNull(PlayUntil(iGame, "Smash!", 20));
        Assert.NotNull(PlayUntil(iGame, "End Game Window", 120));
    }

    private static void EndRunFromPause(GameDriver iGame)
    {
        iGame.Tap("Pause Button");
        iGame.Send("wait 1");
        iGame.Tap("MENU");
        iGame.Send("wait 1");
        iGame.Tap("\"YES\"");
        iGame.Send("wait 1");
    }

    private static void AssertNoErrors(GameDriver iGame)
    {
        Assert.DoesNotContain(iGame.log, iLine => iLine.StartsWith("[Error]") || iLine.StartsWith("[Exception]"));
    }
}
