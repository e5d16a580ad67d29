/*
 * Tests the network debug window, store purchases, cloud profile loading with the music button,
 * the purchase popup's timeout and event contributions. The first test starts its own game with a
 * local server and reads the window's text. The others run on the shared booted game, tapping
 * buttons and then checking the live profile, the saved profile, the analytics events or the event
 * server's answers.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Scripts.Network;
using Billing;
using GameAnalyticsSDK;
using Network.Api.Data;
using UnityEngine;
using Xunit;

/// <summary>
/// The network, the store and the event server, against their stand-ins.
/// </summary>
public class ServiceJobTests
{
    [Fact]
    public void TheNetworkWindowShowsOnlineTheServersTimeInUtcTheEventAndTheSavedGames()
    {
        // The game's clock in a zone nine hours from UTC.
        Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
        try
        {
            using (new LocalServer())
            using (GameDriver lGame = new GameDriver(null, "--development"))
            {
                lGame.Send("wait 3");
                lGame.Tap("Button_DebugNetwork_Inactive");
                lGame.WaitInRealTime("Name: Zombie Marathon");
                string lLook = string.Join("\n", lGame.WaitInRealTime("Network Status: Online"));
                // Takes the lines under "Network UTC:" and "Local UTC:". If the local time were
                // shown in the zone's time instead of UTC, the two would differ by 540 minutes
                // rather than under one.
                Match lTimes = Regex.Match(lLook, @"Network UTC: \n(.+)\nLocal UTC: \n(.+)\n");
                TimeSpan lApart = DateTime.Parse(lTimes.Groups[1].Value, CultureInfo.InvariantCulture) - DateTime.Parse(lTimes.Groups[2].Value, CultureInfo.InvariantCulture);
                Assert.True(Math.Abs(lApart.TotalMinutes) < 1, lTimes.Value);

                Vector2 lSaveUi = lGame.Find("gui button \"Call Save Ui\"").Value;
                // Clicks at the centre of the save button's rectangle and expects the log to
                // report no saved games.
                Assert.Contains("[Log] See My Saves: 0 saved game(s)", lGame.Send(string.Format(CultureInfo.InvariantCulture, "click {0} {1}", lSaveUi.x, lSaveUi.y)));
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", null);
        }
    }

    [Collection(BootedGame.Collection)]
    public class OnTheBootedGame
    {
        [Fact]
        public void APurchaseTheStoreLetsThroughCreditsTheGemsOrOwnsTheCharacterAndIsSaved()
        {
            BootedGame.WaitInRealTime(() => ShopManager.isInAppSystemConnected, "the store's connection");
            int lGems = ProfileManager.profile.gems;
            BootedGame.Tap("Button_Crate_Inactive");
            BillingClient.AcceptNextPurchase();
            BootedGame.Tap("0.99$");
            // The 0.99$ item must add 50 gems both to the live profile and to the profile written
            // to disk.
            Assert.Equal(lGems + 50, ProfileManager.profile.gems);
            Assert.Equal(lGems + 50, GameDriver.SavedProfile(Host.persistentDataPath).gems);
            Assert.Contains(GameAnalytics.events, _event => _event.flowType == GAResourceFlowType.Source && _event.currency == "Gems" && _event.amount == 50 && _event.itemType == "InApp");
            BootedGame.Tap("Button_Close_Inactive");

            BootedGame.Tap("Button_CharacterSelector_Inactive");
            BootedGame.Play(0.5f);
            Host.SceneElement[] lShown = Camera.allCameras.SelectMany(_camera => Host.SceneElements(_camera)).ToArray();
            Rect lTag = lShown.First(_element => _element.text == "1.99$").rect;
            // The icon over the price tag.
            Rect lIcon = lShown.Where(_element => _element.name == "Avatar" && _element.rect.y > lTag.y).OrderBy(_element => Math.Abs(_element.rect.x + _element.rect.width / 2f - lTag.x - lTag.width / 2f) + _element.rect.y).First().rect;
            BootedGame.Touch(new Vector2(lIcon.x + lIcon.width / 2f, lIcon.y + lIcon.height / 2f), Vector2.zero);
            BillingClient.AcceptNextPurchase();
            BootedGame.Tap("Button_New_OrangeWide");
            Assert.True(ProfileManager.GetAvatarPurchased("Zombie_Pirate"));
            Assert.Contains("Zombie_Pirate", GameDriver.SavedProfile(Host.persistentDataPath).purchasedAvatars);
            BootedGame.Tap("Button_Close_Inactive");
        }

        /// <summary>
        /// A fresher cloud save of the profile in use, with more distance, is taken at the next
        /// sign-in; the pause screen's music button then stops and starts the run's music.
        /// </summary>
        [Fact]
        public void TheMusicButtonActsOnAProfileTakenFromTheCloud()
        {
            // The cloud save carries the event, which the profile taken from it then keeps.
            BootedGame.WaitInRealTime(() => PlatformGameService.isPlayerConnected && ProfileManager.profile.eventData != null, "the sign-in and the event");
            ProfileManager.SaveActiveProfile();
            PlayerProfile lStarted = ProfileManager.profile;
            // Ages the active profile by a day and lowers its distance by 1, so the copy just
            // saved is newer and farther and should be taken when the next sign-in runs.
            lStarted.mModificationTimestamp = lStarted.mModificationTimestamp.AddDays(-1);
            lStarted.totalDistance -= 1f;
            PlatformGameService.Initialize();
            BootedGame.Play(1.5f);
            Assert.NotSame(lStarted, ProfileManager.profile);

            BootedGame.StartRun();
            AudioSource lMusic = GameObject.Find("Music Source").GetComponent<AudioSource>();
            Assert.True(lMusic.isPlaying);
            BootedGame.Tap("Gui Stats Indicator Pause Button");
            BootedGame.Tap("Button_Music_Off");
            Assert.False(lMusic.isPlaying);
            // A second tap on the same button starts the music again.
            BootedGame.Tap("Button_Music_Off");
            Assert.True(lMusic.isPlaying);
            BootedGame.Tap("CONTINUE");
            BootedGame.EndRun();
        }

        [Fact]
        public void TheWaitingPopupGivesUpAfterTwelveSecondsAndGrantsNothing()
        {
            bool lCompleted = false;
            new InAppPurchasePopUp(Camera.allCameras.First(_camera => _camera.name == "Main Window"), ShopManager.inAppProducts[0], () => lCompleted = true);
            // At 11.8 seconds the popup is still up, and a touch there does not open the shop.
            BootedGame.Play(11.8f);
            BootedGame.Touch(new Vector2(618, 1178), Vector2.zero);
            Assert.DoesNotContain(Camera.allCameras, _camera => _camera.name == "Shop Window");
            // After 12.1 seconds in all the popup is gone, the crate button opens the shop, and
            // the completion callback has never run.
            BootedGame.Play(0.3f);
            BootedGame.Tap("Button_Crate_Inactive");
            Assert.Contains(Camera.allCameras, _camera => _camera.name == "Shop Window");
            Assert.False(lCompleted);
            BootedGame.Tap("Button_Close_Inactive");
        }

        [Fact]
        public void EachEventKindSendsItsOwnPartOfTheRunAndTheServersAnswerComesBack()
        {
            BootedGame.WaitInRealTime(() => NetworkController.eventServerClient.eventAvalible, "the event");
            EventData lEvent = ProfileManager.profile.eventData;
            EventData.EventType lKind = lEvent.type;
            // The recorded run holds 7 coins, a distance of 6.45 and 3 destroyed obstacles; each
            // event kind expects its own part of it: 7, 12 and 3.
            SessionStats lStats = new SessionStats(1, 0);
            lStats.Record(SessionStats.RecordTarget.Coins, 7);
            lStats.Record(SessionStats.RecordTarget.Distance, 6.45f);
            for (int i = 0; i < 3; i++)
            {
                lStats.Record(SessionStats.RecordTarget.DestroyedObstacles, 1);
            }
            foreach ((EventData.EventType kind, int part) lCase in new[] { (EventData.EventType.Coins, 7), (EventData.EventType.Distance, 12), (EventData.EventType.ObstacleDestroyed, 3) })
            {
                // The event's kind is swapped for each case and restored after the loop.
                lEvent.type = lCase.kind;
                int lSent = lEvent.localContribution;
                // The value -1 marks no answer yet, so the wait ends only once the callback has
                // returned a count.
                int lApproved = -1;
                // Sent once no other contribution is on its way.
                BootedGame.WaitInRealTime(() =>
                {
                    if (lEvent.localContribution == lSent)
                    {
                        NetworkController.eventServerClient.ProcessContribution(lStats, (iSuccess, iContribution) => lApproved = iContribution);
                    }
                    return lApproved >= 0;
                }, "the server's answer");
                Assert.Equal(lCase.part, lApproved);
                // The local total must grow by exactly the part the server approved.
                Assert.Equal(lSent + lCase.part, lEvent.localContribution);
            }
            lEvent.type = lKind;
        }
    }
}
