using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProfilePersistence;
using UnityEngine;
using Xunit;

/// <summary>
/// The profile saved, restored and synced with the cloud save (the Play Games stand-in keeps it
/// under the data folder), played through the host as a player would.
/// </summary>
public class ProfileJobTests
{
    private static bool Shows(List<string> iLook, string iText)
    {
        return iLook.Any(_line => _line.Contains(iText));
    }

    private static void TapAndWait(GameDriver iGame, string iName)
    {
        iGame.Tap(iName);
        iGame.Send("wait 0.5");
    }

    private static GameDriver Boot(string iDataPath = null, params string[] iFlags)
    {
        GameDriver lGame = new GameDriver(iDataPath, iFlags);
        lGame.Send("wait 3");
        return lGame;
    }

    private static string ProfileFile(string iDataPath)
    {
        return Path.Combine(iDataPath, "Profile", "PlayerProfile.zrs");
    }

    private static string CloudFile(string iDataPath)
    {
        return Path.Combine(iDataPath, "Saved Games", "Profile.sav");
    }

    /// <summary>Saves iProfile with the game's own persistence code, stamped now, and moves the file to iFile.</summary>
    private static void WriteProfile(PlayerProfile iProfile, string iFile)
    {
        string lPrevious = Host.persistentDataPath;
        Host.persistentDataPath = GameDriver.NewDataPath();
        try
        {
            new ProfilePersistenceController().SaveProfile(iProfile, true);
            Directory.CreateDirectory(Path.GetDirectoryName(iFile));
            File.Move(ProfileFile(Host.persistentDataPath), iFile);
            Directory.Delete(Host.persistentDataPath, true);
        }
        finally
        {
            Host.persistentDataPath = lPrevious;
        }
    }

    /// <summary>The free chest in the shop, opened and closed: a save whose chest counts down.</summary>
    private static void OpenFreeChest(GameDriver iGame)
    {
        TapAndWait(iGame, "Button_Crate_Inactive");
        TapAndWait(iGame, "text \"Free\"");
        TapAndWait(iGame, "Button_SmallGreen_Inactive");
        TapAndWait(iGame, "Button_Close_Inactive");
    }

    [Fact]
    public void EachSaveKeepsThePreviousAsBackupAndAStartLoadsTheFileElseTheBackup()
    {
        using (GameDriver lGame = Boot(null, "--development"))
        {
            OpenFreeChest(lGame);
            string lFirstSave = File.ReadAllText(ProfileFile(lGame.dataPath));
            Assert.False(lFirstSave.StartsWith("<?xml"));
            lGame.EditProfile(("Coins", 1));
            TapAndWait(lGame, "Button_Castle_Inactive");
            TapAndWait(lGame, "text \"BUILD\"");
            Assert.Equal(lFirstSave, File.ReadAllText(ProfileFile(lGame.dataPath) + ".backup"));
            lGame.Quit();

            // Started again on the same data, and closed without removing it: the castle is built
            // and the chest counts down.
            GameDriver lNext = Boot(lGame.dataPath);
            Assert.True(Shows(lNext.Look(), "text \"x2\""));
            TapAndWait(lNext, "Button_Crate_Inactive");
            Assert.True(Shows(lNext.Look(), "text \"Free In\""));
            lNext.Quit();

            // The main file spoilt (and no cloud save to offer): the backup, one save older.
            File.WriteAllText(ProfileFile(lGame.dataPath), "spoilt");
            File.Delete(CloudFile(lGame.dataPath));
            lNext = Boot(lGame.dataPath);
            Assert.True(Shows(lNext.Look(), "Local Save file was corrupted"));
            TapAndWait(lNext, "Button_SmallGreen_Inactive");
            Assert.True(Shows(lNext.Look(), "text \"x1\""));
            TapAndWait(lNext, "Button_Crate_Inactive");
            Assert.True(Shows(lNext.Look(), "text \"Free In\""));
            lNext.Quit();
        }
    }

    [Fact]
    public void SavesGoToTheCloudAndADifferentCloudProfileIsTakenOnlyWhenConfirmedTwice()
    {
        string lCloudSave;
        using (GameDriver lGame = Boot(null, "--development"))
        {
            OpenFreeChest(lGame);
            lGame.EditProfile(("Coins", 1));
            TapAndWait(lGame, "Button_Castle_Inactive");
            TapAndWait(lGame, "text \"BUILD\"");
            lCloudSave = File.ReadAllText(CloudFile(lGame.dataPath));
            Assert.Equal(File.ReadAllText(ProfileFile(lGame.dataPath)), lCloudSave);
        }

        foreach (bool lConfirm in new[] { true, false })
        {
            string lDataPath = GameDriver.NewDataPath();
            Directory.CreateDirectory(Path.GetDirectoryName(CloudFile(lDataPath)));
            File.WriteAllText(CloudFile(lDataPath), lCloudSave);
            using (GameDriver lGame = Boot(lDataPath))
            {
                Assert.True(Shows(lGame.Look(), "A different save was found in the cloud."));
                TapAndWait(lGame, lConfirm ? "text \"YES\"" : "text \"NO\"");
                if (lConfirm)
                {
                    Assert.True(Shows(lGame.Look(), "Are you sure?"));
                    TapAndWait(lGame, "text \"YES\"");
                }
                // The menu is built again on the castle the cloud profile has.
                Assert.Equal(lConfirm, Shows(lGame.Look(), "text \"x2\""));
                TapAndWait(lGame, "Button_Crate_Inactive");
                Assert.Equal(lConfirm, Shows(lGame.Look(), "text \"Free In\""));
            }
        }
    }

    /// <summary>
    /// The same profile (one guid) in the cloud and on the device: a fresher cloud save with more
    /// distance is taken silently, a fresher one with less is offered, an older one is left.
    /// </summary>
    [Theory]
    [InlineData(true, 800f, "taken")]
    [InlineData(true, 300f, "offered")]
    [InlineData(false, 800f, "left")]
    public void TheSameProfileInTheCloudIsTakenOfferedOrLeftByFreshnessAndDistance(bool iCloudFresher, float iCloudDistance, string iOutcome)
    {
        string lDataPath = GameDriver.NewDataPath();
        PlayerProfile lLocal = PlayerProfile.Create();
        lLocal.scoreRecord = 111;
        lLocal.totalDistance = 500f;
        PlayerProfile lCloud = PlayerProfile.Create();
        lCloud.guid = lLocal.guid;
        lCloud.scoreRecord = 222;
        lCloud.totalDistance = iCloudDistance;
        foreach (PlayerProfile lProfile in iCloudFresher ? new[] { lLocal, lCloud } : new[] { lCloud, lLocal })
        {
            WriteProfile(lProfile, lProfile == lLocal ? ProfileFile(lDataPath) : CloudFile(lDataPath));
        }

        using (GameDriver lGame = Boot(lDataPath))
        {
            List<string> lLook = lGame.Look();
            Assert.Equal(iOutcome == "offered", Shows(lLook, "A newer save was found in the cloud."));
            Assert.Equal(iOutcome == "taken", Shows(lLook, "text \"222\""));
            Assert.Equal(iOutcome != "taken", Shows(lLook, "text \"111\""));
        }
    }
}
