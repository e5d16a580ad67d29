/*
 * Drives the real game through GameDriver with text commands (tap, click, key, swipe, wait) and
 * reads back its scene description with Look, its log, and the profile it saved. Helpers locate
 * elements by parsing the " at x y [" coordinates out of look lines, then tap their centres. Each
 * test boots a fresh game, sometimes with --development or a language flag, and navigates the menu
 * windows. Assertions check which camera is active, which texts are shown, which log lines
 * appeared and what the saved profile holds. Currency comes from EditProfile in development
 * builds, and one test starts a LocalServer so the store and network paths run online.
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
using ProfilePersistence;
using UnityEngine;
using Xunit;

/// <summary>
/// The main menu and its windows (main, avatars, shop, castle, debug windows, texts), played
/// through the host as a player would. Currency comes from the development build's profile
/// editor, as a tester would get it.
/// </summary>
public class MenuJobTests
{
    /// <summary>
    /// Matches by substring, so a partial string such as "Button_Debug" covers every debug button.
    /// </summary>
    private static bool Shows(List<string> iLook, string iText)
    {
        return iLook.Any(_line => _line.Contains(iText));
    }

    /// <summary>The centre of the index-th thing `look` shows whose line holds iName.</summary>
    private static Vector2 At(List<string> iLook, string iName, int iIndex = 0)
    {
        // Only lines that contain both the name and " at " count. ElementAt throws if fewer than
        // iIndex + 1 such lines exist, which makes a missing element fail the test.
        string lLine = iLook.Where(_line => _line.Contains(iName) && _line.Contains(" at ")).ElementAt(iIndex);
        // Takes the two integers after " at " and before the bracket. For a line ending "at 120
        // -40 [" the centre is (120, -40).
        Match lMatch = Regex.Match(lLine, @" at (-?\d+) (-?\d+) \[");
        return new Vector2(float.Parse(lMatch.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(lMatch.Groups[2].Value, CultureInfo.InvariantCulture));
    }

    private static void Tap(GameDriver iGame, Vector2 iAt)
    {
        iGame.Send(string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", iAt.x, iAt.y));
        // Every tap is followed by half a second of waiting so the UI can react before the next
        // look.
        iGame.Send("wait 0.5");
    }

    private static void TapAndWait(GameDriver iGame, string iName, int iIndex = 0)
    {
        Tap(iGame, At(iGame.Look(), iName, iIndex));
    }

    /// <summary>
    /// Taps the avatar icon over the (last shown) price tag iPrice, or, with iPrice null, the
    /// first or last icon of the mutant strip (the lower one).
    /// </summary>
    private static void TapAvatar(GameDriver iGame, string iPrice, bool iFirstMutant = false)
    {
        List<string> lLook = iGame.Look();
        // Collects the centre of every avatar collider in the order the look lists them.
        List<Vector2> lIcons = Enumerable.Range(0, lLook.Count(_line => _line.Contains("collider Avatar "))).Select(_index => At(lLook, "collider Avatar ", _index)).ToList();
        if (iPrice == null)
        {
            // Icons below y 640 are taken as the mutant strip, which the summary calls the lower
            // one. Sorting them by x makes First the leftmost and Last the rightmost.
            List<Vector2> lMutants = lIcons.Where(_icon => _icon.y < 640).OrderBy(_icon => _icon.x).ToList();
            Tap(iGame, iFirstMutant ? lMutants.First() : lMutants.Last());
            return;
        }
        // Uses the last line showing the price, so when a price appears more than once the last
        // occurrence decides.
        Vector2 lTag = At(lLook, iPrice, lLook.Count(_line => _line.Contains(iPrice)) - 1);
        // Keeps only icons above the tag and picks the one with the least horizontal distance plus
        // height above the tag. For a tag at (100, 300), an icon at (100, 400) scores 100 and one
        // at (300, 350) scores 250, so the first is tapped.
        Tap(iGame, lIcons.Where(_icon => _icon.y > lTag.y).OrderBy(_icon => Math.Abs(_icon.x - lTag.x) + (_icon.y - lTag.y)).First());
    }

    private static void Click(GameDriver iGame, Vector2 iAt)
    {
        // Unlike Tap, Click adds no wait, so callers send their own wait before looking.
        iGame.Send(string.Format(CultureInfo.InvariantCulture, "click {0} {1}", iAt.x, iAt.y));
    }

    private static GameDriver Boot(params string[] iFlags)
    {
        GameDriver lGame = new GameDriver(iFlags);
        // Lets the boot finish before the first command that depends on the menu.
        lGame.Send("wait 3");
        return lGame;
    }

    // ---- Main window ----

    [Fact]
    public void MainWindowButtonsOpenTheirWindowsAndEachCloseReturnsToMain()
    {
        using (GameDriver lGame = Boot())
        {
            // Each button must open its window as the depth-1 camera, and Close must bring Main
            // back before the next button is tried.
            foreach ((string button, string window) lPair in new[] { ("Button_CharacterSelector_Inactive", "Avatars Window"), ("Button_Castle_Inactive", "Castle Window"), ("Button_Crate_Inactive", "Shop Window") })
            {
                TapAndWait(lGame, lPair.button);
                Assert.Contains("camera \"" + lPair.window + "\" depth 1", lGame.Look());
                TapAndWait(lGame, "Button_Close_Inactive");
                Assert.Contains("camera \"Main Window\" depth 1", lGame.Look());
            }
            // The whole round trip must not write an error or exception line to the log.
            Assert.DoesNotContain(lGame.log, _line => _line.StartsWith("[Error]") || _line.StartsWith("[Exception]"));
        }
    }

    [Fact]
    public void RunButtonAndSpaceKeyStartARun()
    {
        foreach (string lStart in new[] { "tap", "key" })
        {
            // Each start method gets its own freshly booted game, so the second method does not
            // begin inside a run.
            using (GameDriver lGame = Boot())
            {
                if (lStart == "tap")
                {
                    TapAndWait(lGame, "Button_StartRun_Inactive");
                }
                else
                {
                    lGame.Send("key Space");
                }
                // The run is given a second before the look, then Run Gui must be on top and Main
                // Window gone.
                lGame.Send("wait 1");
                List<string> lLook = lGame.Look();
                Assert.Contains("camera \"Run Gui\" depth 1", lLook);
                Assert.DoesNotContain("camera \"Main Window\" depth 1", lLook);
            }
        }
    }

    [Fact]
    public void DebugButtonsShowOnlyInADevelopmentBuildAndOpenTheDebugWindows()
    {
        using (GameDriver lGame = Boot())
        {
            // Without --development, no debug button of any kind is in the look.
            Assert.False(Shows(lGame.Look(), "Button_Debug"));
        }
        using (GameDriver lGame = Boot("--development"))
        {
            string[] lWindows = { "gui box \"Challenges\"", "gui box \"Network Status: Offline\"", "gui button \"Save Profile\"" };
            for (int i = 0; i < lWindows.Length; i++)
            {
                // Checks each window in turn: i = 0 taps the first Challanges button, i = 1 the
                // first Network button, and i = 2 the second Network button, which opens the
                // profile editor with its Save Profile button.
                TapAndWait(lGame, i == 0 ? "Button_DebugChallanges_Inactive" : "Button_DebugNetwork_Inactive", i == 0 ? 0 : i - 1);
                List<string> lLook = lGame.Look();
                Assert.True(Shows(lLook, lWindows[i]), lWindows[i] + " is not shown");
                // Every debug window is left through its Back button and must return to Main.
                Click(lGame, At(lLook, "gui button \"Back\""));
                lGame.Send("wait 0.5");
                Assert.Contains("camera \"Main Window\" depth 1", lGame.Look());
            }
        }
    }

    [Fact]
    public void ProfileEditorChangesAndSavesTheProfile()
    {
        using (GameDriver lGame = Boot("--development"))
        {
            // The castle build that follows spends coins, so the saved coins reflect both the edit
            // and the build.
            lGame.EditProfile(("Coins", 2), ("Keys", 3), ("Brain", 1), ("Monster Charges", 1));
            TapAndWait(lGame, "Button_Castle_Inactive");
            TapAndWait(lGame, "text \"BUILD\"");
            TapAndWait(lGame, "Button_Close_Inactive");
            TapAndWait(lGame, "Button_DebugNetwork_Inactive", 1);
            List<string> lLook = lGame.Look();
            // The tutorial state button's label goes on to its second line, the state's.
            foreach (string lButton in new[] { "Controls\"", "gui button \"Reset Avatars\"", "gui button \"Reset Castle\"", "gui button \"Save Profile\"" })
            {
                // All clicks use positions from the single look taken before them. Save Profile
                // comes last, so the tutorial change and both resets are part of what is saved.
                Click(lGame, At(lLook, lButton));
            }
            lGame.Send("wait 0.5");
            PlayerProfile lSaved = lGame.SavedProfile();
            // In the castle test one coin step leaves 900 after the same build, and two steps here
            // leave 1900.
            Assert.Equal(1900, lSaved.coins);
            Assert.Equal(3, lSaved.keys);
            Assert.Equal(10, lSaved.resourcesBrain);
            Assert.Equal(6, lSaved.monsterCharges);
            Assert.Equal(TutorialController.TutorialState.Resurrection, lSaved.tutorialState);
            // Both resets leave their lists null in the saved profile, not empty, even though a
            // node had just been built.
            Assert.Null(lSaved.purchasedAvatars);
            Assert.Null(lSaved.builtNodes);
        }
    }

    // ---- Avatars window ----

    [Fact]
    public void AvatarsBuyWithCoinsOrGemsOwnsActivatesAndSavesAndSelectMakesAnOwnedOneActive()
    {
        using (GameDriver lGame = Boot("--development"))
        {
            // Buying the 40-gem avatar leaves 10 gems and the 5000-coin one leaves 0 coins, so the
            // edits gave 50 gems and 5000 coins.
            lGame.EditProfile(("Coins", 5), ("Gems", 5));
            TapAndWait(lGame, "Button_CharacterSelector_Inactive");

            // The player strip: the gem-priced Disco Zombie; the mutant strip: Brute for coins.
            TapAvatar(lGame, "text \"40\"");
            Assert.True(Shows(lGame.Look(), "\"Disco Zombie\""));
            Assert.True(Shows(lGame.Look(), "text \"BUY\""));
            // The green wide button's label changes with state: BUY before the purchase and RUN
            // once the avatar is owned and active.
            TapAndWait(lGame, "Button_New_GreenWide");
            Assert.True(Shows(lGame.Look(), "text \"RUN\""));

            TapAvatar(lGame, "text \"5000\"");
            Assert.True(Shows(lGame.Look(), "\"Brute\""));
            TapAndWait(lGame, "Button_New_GreenWide");
            Assert.True(Shows(lGame.Look(), "text \"RUN\""));

            // Each purchase is saved at once and also makes the bought avatar active for its
            // strip.
            PlayerProfile lSaved = lGame.SavedProfile();
            Assert.Equal(0, lSaved.coins);
            Assert.Equal(10, lSaved.gems);
            Assert.Contains("Zombie_Disco", lSaved.purchasedAvatars);
            Assert.Contains("Mutant_02", lSaved.purchasedAvatars);
            Assert.Equal("Zombie_Disco", lSaved.activeCharacterAvatar);
            Assert.Equal("Mutant_02", lSaved.activeMonsterAvatar);

            // The free mutant, owned, is now SELECT; RUN on the active one returns to Main.
            TapAvatar(lGame, null);
            Assert.True(Shows(lGame.Look(), "\"Mutant\""));
            Assert.True(Shows(lGame.Look(), "text \"SELECT\""));
            TapAndWait(lGame, "Button_New_GreenWide");
            Assert.True(Shows(lGame.Look(), "text \"RUN\""));
            // SELECT saves the owned mutant as active, and only then does RUN close the window.
            Assert.Equal("Mutant_01", lGame.SavedProfile().activeMonsterAvatar);
            TapAndWait(lGame, "Button_New_GreenWide");
            Assert.Contains("camera \"Main Window\" depth 1", lGame.Look());
        }
    }

    [Fact]
    public void AvatarShortOfGemsStaysUnbought()
    {
        // No EditProfile here, so the profile starts without gems and the purchase cannot go
        // through.
        using (GameDriver lGame = Boot())
        {
            TapAndWait(lGame, "Button_CharacterSelector_Inactive");
            TapAvatar(lGame, "text \"40\"");
            TapAndWait(lGame, "Button_New_GreenWide");
            Assert.True(Shows(lGame.Look(), "text \"BUY\""));
            // The game may never have saved, so ProfileOrNew compares against a fresh profile
            // instead.
            Assert.DoesNotContain("Zombie_Disco", ProfileOrNew(lGame).purchasedAvatars);
        }
    }

    [Fact]
    public void CastleLockedAvatarOpensTheCastleOnItsNode()
    {
        using (GameDriver lGame = Boot())
        {
            TapAndWait(lGame, "Button_CharacterSelector_Inactive");
            // The first mutant icon here needs a castle node, so its button reads CASTLE.
            TapAvatar(lGame, null, true);
            Assert.True(Shows(lGame.Look(), "\"Alien\""));
            Assert.True(Shows(lGame.Look(), "text \"CASTLE\""));
            TapAndWait(lGame, "Button_New_OrangeWide");
            List<string> lLook = lGame.Look();
            Assert.Contains("camera \"Castle Window\" depth 1", lLook);
            // The castle opens with the Alien node selected, showing its name and its 5000 price.
            Assert.True(Shows(lLook, "text \"Alien\""));
            Assert.True(Shows(lLook, "text \"5000\""));
        }
    }

    [Fact]
    public void AvatarStripDragsWhenItHoldsMoreThanFits()
    {
        using (GameDriver lGame = Boot())
        {
            TapAndWait(lGame, "Button_CharacterSelector_Inactive");
            Vector2 lStrip = At(lGame.Look(), "collider Slider Root");
            Vector2 lDisco = At(lGame.Look(), "text \"40\"");
            // Swipes from 200 to the right of the strip's centre and checks that the 40-gem tag
            // ends up more than 100 to the left of where it started.
            lGame.Send(string.Format(CultureInfo.InvariantCulture, "swipe left {0} {1}", lStrip.x + 200, lStrip.y));
            lGame.Send("wait 1");
            Assert.True(At(lGame.Look(), "text \"40\"").x < lDisco.x - 100);
        }
    }

    [Fact]
    public void InAppAvatarOfflineShowsANotificationThatATapCloses()
    {
        using (GameDriver lGame = Boot())
        {
            TapAndWait(lGame, "Button_CharacterSelector_Inactive");
            // Offline the in-app avatar has no store price and shows Unavailable, and buying it
            // brings up a notification.
            TapAvatar(lGame, "text \"Unavailable\"");
            Assert.True(Shows(lGame.Look(), "\"Pirate Zombie\""));
            TapAndWait(lGame, "Button_New_OrangeWide");
            Assert.True(Shows(lGame.Look(), "text \"Notification\""));
            TapAndWait(lGame, "Button_SmallGreen_Inactive");
            Assert.False(Shows(lGame.Look(), "text \"Notification\""));
            Assert.Contains("camera \"Avatars Window\" depth 1", lGame.Look());
        }
    }

    [Fact]
    public void OnlineTheInAppAvatarAndGemPacksAskTheStoreWhichAnswersUnpaid()
    {
        // The server is started before the game boots, so the game inherits the environment
        // variables pointing at it.
        using (new LocalServer())
        using (GameDriver lGame = Boot())
        {
            TapAndWait(lGame, "Button_CharacterSelector_Inactive");
            // The store connects once the reachability check, in real time, has verified the network.
            lGame.WaitInRealTime("text \"1.99$\"");
            TapAvatar(lGame, "text \"1.99$\"");
            Assert.True(Shows(lGame.Look(), "\"Pirate Zombie\""));
            TapAndWait(lGame, "Button_New_OrangeWide");
            // The purchase goes to the server's store, which answers Unpaid. The avatar keeps its
            // price tag and the profile gains nothing.
            Assert.Contains(lGame.log, _line => _line.Contains("purchase of character_zombie_pirate not made: Unpaid"));
            Assert.True(Shows(lGame.Look(), "text \"1.99$\""));
            TapAndWait(lGame, "Button_Close_Inactive");

            TapAndWait(lGame, "Button_Crate_Inactive");
            Assert.True(Shows(lGame.Look(), "text \"0.99$\""));
            TapAndWait(lGame, "text \"0.99$\"");
            Assert.Contains(lGame.log, _line => _line.Contains("purchase of gems_small not made: Unpaid"));
            // After the unpaid gem pack no notification button is shown, unlike the offline gem
            // pack test.
            Assert.False(Shows(lGame.Look(), "Button_SmallGreen_Inactive"));

            PlayerProfile lSaved = ProfileOrNew(lGame);
            Assert.Equal(0, lSaved.gems);
            Assert.DoesNotContain("Zombie_Pirate", lSaved.purchasedAvatars);
        }
    }

    // ---- Shop window ----

    [Fact]
    public void ShopFreeChestGivesRewardsSavesShowsThemAndThenCountsDown()
    {
        using (GameDriver lGame = Boot())
        {
            TapAndWait(lGame, "Button_Crate_Inactive");
            // Opening the free chest shows Chest Opened, and after it closes the button shows a
            // countdown within seconds of 03:59:59.
            TapAndWait(lGame, "text \"Free\"");
            Assert.True(Shows(lGame.Look(), "text \"Chest Opened\""));
            TapAndWait(lGame, "Button_SmallGreen_Inactive");
            List<string> lLook = lGame.Look();
            Assert.True(Shows(lLook, "text \"Free In\""));
            Assert.True(Shows(lLook, "text \"03:59:5"));

            PlayerProfile lSaved = lGame.SavedProfile();
            Assert.False(lSaved.freeChestCharged);
            // Rewards vary, so the check only asks that coins, wood or stone were gained.
            Assert.True(lSaved.coins + lSaved.resourcesWood + lSaved.resourcesStone > 0);
        }
    }

    [Fact]
    public void KeyAndGoldChestsTakeTheirPriceOrShowThePlaceholder()
    {
        using (GameDriver lGame = Boot("--development"))
        {
            TapAndWait(lGame, "Button_Crate_Inactive");
            // The second chest button leads to the placeholder when keys are short, and the chest
            // only opens once keys and gems have been added.
            TapAndWait(lGame, "Button_New_Green", 1);
            Assert.True(Shows(lGame.Look(), "text \"Shop Placeholder\""));
            TapAndWait(lGame, "Button_SmallGreen_Inactive");
            TapAndWait(lGame, "Button_Close_Inactive");

            lGame.EditProfile(("Keys", 5), ("Gems", 10));
            TapAndWait(lGame, "Button_Crate_Inactive");
            TapAndWait(lGame, "Button_New_Green", 1);
            Assert.True(Shows(lGame.Look(), "text \"Chest Opened\""));
            TapAndWait(lGame, "Button_SmallGreen_Inactive");
            TapAndWait(lGame, "Button_New_Green", 2);
            Assert.True(Shows(lGame.Look(), "text \"Chest Opened\""));

            PlayerProfile lSaved = lGame.SavedProfile();
            // Opening the key chest spends all 5 keys, and the gold chest spends gems, which is
            // why fewer than 100 remain.
            Assert.Equal(0, lSaved.keys);
            Assert.True(lSaved.gems < 100);
            Assert.True(lSaved.coins > 0);
        }
    }

    [Fact]
    public void ChestsAndCastleBuildsReachTheAnalyticsAsSourcesAndSinks()
    {
        using (GameDriver lGame = Boot("--development"))
        {
            lGame.EditProfile(("Coins", 1), ("Keys", 5), ("Gems", 10));
            TapAndWait(lGame, "Button_Castle_Inactive");
            TapAndWait(lGame, "text \"BUILD\"");
            TapAndWait(lGame, "Button_Close_Inactive");
            TapAndWait(lGame, "Button_Crate_Inactive");
            // The free chest, then the silver one in its place and the gold one below it.
            foreach (int lChest in new[] { 0, 0, 1 })
            {
                TapAndWait(lGame, "Button_New_Green", lChest);
                TapAndWait(lGame, "Button_SmallGreen_Inactive");
            }
            // Sink lines are matched in full after the prefix. Source lines, those starting with a
            // parenthesis, are matched by prefix and suffix only, which leaves the amount and
            // resource open.
            foreach (string lEvent in new[] { "Sink Coins 100 (Castle Upgrade, Castle Lv1)", "(Chest, Wood)", "Sink Keys 5 (Chest, Open Silver)", "(Chest, Silver)", "Sink Gems 100 (Chest, Open Gold)", "(Chest, Gold)" })
            {
                Assert.Contains(lGame.log, _line => _line.StartsWith("[Log] GameAnalytics: resource " + (lEvent.StartsWith("(") ? "Source " : "")) && _line.EndsWith(lEvent));
            }
        }
    }

    [Fact]
    public void GemPackOfflineShowsTheNotification()
    {
        using (GameDriver lGame = Boot())
        {
            TapAndWait(lGame, "Button_Crate_Inactive");
            Assert.True(Shows(lGame.Look(), "text \"Handful of Gems\""));
            TapAndWait(lGame, "Button_New_Green", 3);
            Assert.True(Shows(lGame.Look(), "text \"Notification\""));
        }
    }

    [Fact]
    public void ShopBadgeLightsWhenTheFreeChestIsReadyOrKeysReachFive()
    {
        string lPreviousPath = Host.persistentDataPath;
        // Sets the data path to a unique temporary folder so the profile manager starts from
        // nothing, and restores the old path in finally.
        Host.persistentDataPath = Path.Combine(Path.GetTempPath(), "MenuJobTests-" + Guid.NewGuid().ToString("N"));
        try
        {
            ProfileManager.Initialize(null);
            // Each case is (free chest charged, keys, expected badge count). A charged chest
            // counts 1 and five or more keys count 1, so (true, 5) gives 2 while 4 keys give
            // nothing.
            foreach ((bool charged, int keys, int lit) lCase in new[] { (true, 0, 1), (false, 4, 0), (false, 5, 1), (true, 5, 2) })
            {
                ProfileManager.profile.freeChestCharged = lCase.charged;
                ProfileManager.profile.keys = lCase.keys;
                Assert.Equal(lCase.lit, ShopManager.GetShopWindowIndication());
            }
        }
        finally
        {
            Host.persistentDataPath = lPreviousPath;
        }
    }

    // ---- Castle window ----

    [Fact]
    public void CastleBuildPaysMarksBuiltUnlocksTheNextNodeSavesAndRaisesTheMultiplier()
    {
        using (GameDriver lGame = Boot("--development"))
        {
            lGame.EditProfile(("Coins", 1));
            Assert.True(Shows(lGame.Look(), "text \"1\""));
            TapAndWait(lGame, "Button_Castle_Inactive");
            Assert.True(Shows(lGame.Look(), "text \"Castle Level 1\""));
            // The build is paid from the 1000 coins the edit gave, leaving 900, and marks Castle
            // Lv1 as built.
            TapAndWait(lGame, "text \"BUILD\"");
            Assert.True(Shows(lGame.Look(), "text \" Rewards\""));

            PlayerProfile lSaved = lGame.SavedProfile();
            Assert.Equal(new[] { "Castle Lv1" }, lSaved.builtNodes);
            Assert.Equal(900, lSaved.coins);

            // The second node, Wombie, is now offered with a BUILD button and a 700 price.
            TapAndWait(lGame, "collider Gui Node", 1);
            List<string> lLook = lGame.Look();
            Assert.True(Shows(lLook, "text \"Wombie\""));
            Assert.True(Shows(lLook, "text \"BUILD\""));
            Assert.True(Shows(lLook, "text \"700\""));

            TapAndWait(lGame, "Button_Close_Inactive");
            lLook = lGame.Look();
            // Back on Main, x2 is shown and the bare "1" text is no longer there.
            Assert.True(Shows(lLook, "text \"x2\""));
            Assert.False(Shows(lLook, "text \"1\""));
        }
    }

    [Fact]
    public void CastleShortOfResourcesSuggestsAChestThatOpensInTheShopAndComesBack()
    {
        using (GameDriver lGame = Boot())
        {
            TapAndWait(lGame, "Button_Castle_Inactive");
            // With no edits the build cannot be paid, so the castle offers "Get More:" suggestions
            // instead.
            TapAndWait(lGame, "text \"BUILD\"");
            Assert.True(Shows(lGame.Look(), "text \"Get More:\""));
            // The second blue suggestion opens a chest, and closing it returns to the castle, not
            // the shop. The saved profile shows the free chest was used.
            TapAndWait(lGame, "Button_New_Blue", 1);
            Assert.True(Shows(lGame.Look(), "text \"Chest Opened\""));
            TapAndWait(lGame, "Button_SmallGreen_Inactive");
            Assert.Contains("camera \"Castle Window\" depth 1", lGame.Look());
            Assert.False(lGame.SavedProfile().freeChestCharged);
        }
    }

    [Fact]
    public void CastleSuggestionRunStartsARun()
    {
        using (GameDriver lGame = Boot())
        {
            TapAndWait(lGame, "Button_Castle_Inactive");
            TapAndWait(lGame, "text \"BUILD\"");
            // The first blue suggestion starts a run.
            TapAndWait(lGame, "Button_New_Blue", 0);
            lGame.Send("wait 1");
            Assert.Contains("camera \"Run Gui\" depth 1", lGame.Look());
        }
    }

    [Fact]
    public void CastleTreeDragsToScroll()
    {
        using (GameDriver lGame = Boot())
        {
            TapAndWait(lGame, "Button_Castle_Inactive");
            Vector2 lFirst = At(lGame.Look(), "collider Gui Node");
            // Swipes down at (360, 800), and the first node must end up more than 100 lower than
            // before.
            lGame.Send("swipe down 360 800");
            lGame.Send("wait 1");
            Assert.True(At(lGame.Look(), "collider Gui Node").y < lFirst.y - 100);
        }
    }

    [Fact]
    public void CastleNodeTappedStraightAfterAnotherIsShown()
    {
        using (GameDriver lGame = Boot())
        {
            TapAndWait(lGame, "Button_Castle_Inactive");
            List<string> lLook = lGame.Look();
            // No frame without a finger between the two taps: the second is measured from its own start.
            foreach (Vector2 lNode in new[] { At(lLook, "collider Gui Node", 1), At(lLook, "collider Gui Node", 0) })
            {
                // The two taps go out with no wait between them. The last one tapped, node 0
                // (Castle Level 1), must be the one shown.
                lGame.Send(string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", lNode.x, lNode.y));
            }
            lGame.Send("wait 0.5");
            lLook = lGame.Look();
            Assert.True(Shows(lLook, "text \"Castle Level 1\""));
            Assert.False(Shows(lLook, "text \"Wombie\""));
        }
    }

    // ---- Texts ----

    [Fact]
    public void LabelsComeInTheLanguageOfTheDeviceWithEnglishForAnEmptyCell()
    {
        using (GameDriver lGame = Boot("--language", "French"))
        {
            TapAndWait(lGame, "Button_CharacterSelector_Inactive");
            List<string> lLook = lGame.Look();
            // The French build translates most labels, while a cell left empty falls back to
            // English, such as "Fresh from the grave".
            Assert.True(Shows(lLook, "text \"CHOISIS TON ZOMBIE\""));
            Assert.True(Shows(lLook, "text \"COURIR\""));
            Assert.True(Shows(lLook, "text \"Zombie\""));
            Assert.True(Shows(lLook, "Fresh from the grave"));
        }
        using (GameDriver lGame = Boot("--language", "Japanese"))
        {
            TapAndWait(lGame, "Button_CharacterSelector_Inactive");
            // Japanese has no translated text here, so the English title is shown.
            Assert.True(Shows(lGame.Look(), "text \"CHOOSE YOUR ZOMBIE\""));
        }
    }

    private static PlayerProfile ProfileOrNew(GameDriver iGame)
    {
        // SavedProfile can return null when the game has not saved, and a fresh profile then
        // stands for the unchanged state.
        return iGame.SavedProfile() ?? PlayerProfile.Create();
    }
}
