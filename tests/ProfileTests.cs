/*
 * Tests profile saving and loading, encryption, backup rotation, cloud file parsing, applying run
 * stats, and weighted random rolls. InNewDataFolder points Host.persistentDataPath at a unique
 * temporary folder for one test, then restores the old path and deletes the folder. Persistence
 * tests save through ProfilePersistenceController and read back through LoadProfile, which reports
 * its result in a ProfileLoadRequest. The dice tests seed Host's random source first so their
 * counts repeat from run to run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ProfilePersistence;
using UnityEngine;
using Xunit;

public class ProfileTests
{
    /// <summary>Runs iTest with the game's data folder set to a new one, removed afterwards.</summary>
    private static void InNewDataFolder(Action<string> iTest)
    {
        string lDataPath = Path.Combine(Path.GetTempPath(), "ProfileTests-" + Guid.NewGuid().ToString("N"));
        string lOldDataPath = Host.persistentDataPath;
        Host.persistentDataPath = lDataPath;
        try
        {
            iTest(lDataPath);
        }
        finally
        {
            Host.persistentDataPath = lOldDataPath;
            if (Directory.Exists(lDataPath))
            {
                // The folder is only deleted if the test actually created it.
                Directory.Delete(lDataPath, true);
            }
        }
    }

    [Fact]
    public void EncryptionRoundTripsAndNeverLooksLikePlainXml()
    {
        Encryptor lEncryptor = new Encryptor();
        string lXml = new ProfileSerializer().SerializeProfile(PlayerProfile.Create());
        Assert.StartsWith("<?xml", lXml);

        string lEncrypted = lEncryptor.Encrypt(lXml);
        // Encrypted text must neither start like XML nor reveal field names such as "coins".
        Assert.False(lEncrypted.StartsWith("<?xml"));
        Assert.DoesNotContain("coins", lEncrypted);

        string lDecrypted;
        Assert.True(lEncryptor.Decrypt(lEncrypted, out lDecrypted));
        Assert.Equal(lXml, lDecrypted);

        // Decrypt reports failure through its return value and sets the output to null for text
        // that was never encrypted. A copy cut to its first 20 characters also fails.
        Assert.False(lEncryptor.Decrypt("not an encrypted profile", out lDecrypted));
        Assert.Null(lDecrypted);
        Assert.False(lEncryptor.Decrypt(lEncrypted.Substring(0, 20), out lDecrypted));
    }

    [Fact]
    public void SavedProfileLoadsBackWithTimestampsChallengesAndResources()
    {
        InNewDataFolder(lDataPath =>
        {
            PlayerProfile lProfile = PlayerProfile.Create();
            lProfile.coins = 1234;
            // A +2 hour offset and 4321 extra ticks make the round trip check both the offset and
            // sub-second precision.
            lProfile.mMonsterRechargeTimestamp = new DateTimeOffset(2024, 5, 6, 7, 8, 9, TimeSpan.FromHours(2)).AddTicks(4321);
            lProfile.mFreeChestRechargeTimestamp = new DateTimeOffset(2023, 1, 2, 3, 4, 5, TimeSpan.FromHours(-5));
            RunDistanceChallenge lDistanceChallenge = new RunDistanceChallenge(2500f);
            lDistanceChallenge.savedAccumulatedValue = 700f;
            // The three challenge types must load back as the same concrete types, keeping their
            // target, accumulated value and completed flag.
            lProfile.challenges = new Challenge[] { new CollectCoinsInARunChallenge(300), lDistanceChallenge, new DestroyObstacels(40) { completed = true } };
            lProfile.lastRunResources = new List<CastleManager.PriceConstructor> { new CastleManager.PriceConstructor(Resource.Bone, 3) };

            ProfilePersistenceController lController = new ProfilePersistenceController();
            lController.SaveProfile(lProfile, true);

            // The file on disk is not plain XML, so it was saved encrypted.
            string lFileText = File.ReadAllText(Path.Combine(lDataPath, "Profile", "PlayerProfile.zrs"));
            Assert.False(lFileText.StartsWith("<?xml"));

            ProfileLoadRequest lRequest;
            lController.LoadProfile(out lRequest);
            Assert.Equal(ProfileLoadRequest.Status.Completed, lRequest.status);
            PlayerProfile lLoaded = lRequest.profile;

            Assert.Equal(lProfile.guid, lLoaded.guid);
            Assert.Equal(1234, lLoaded.coins);
            Assert.Equal(lProfile.mModificationTimestamp, lLoaded.mModificationTimestamp);
            Assert.Equal(lProfile.mMonsterRechargeTimestamp, lLoaded.mMonsterRechargeTimestamp);
            Assert.Equal(TimeSpan.FromHours(2), lLoaded.mMonsterRechargeTimestamp.Offset);
            Assert.Equal(lProfile.mFreeChestRechargeTimestamp, lLoaded.mFreeChestRechargeTimestamp);

            Assert.Equal(3, lLoaded.challenges.Length);
            Assert.IsType<CollectCoinsInARunChallenge>(lLoaded.challenges[0]);
            RunDistanceChallenge lLoadedDistance = Assert.IsType<RunDistanceChallenge>(lLoaded.challenges[1]);
            Assert.Equal(2500f, lLoadedDistance.targetValue);
            Assert.Equal(700f, lLoadedDistance.savedAccumulatedValue);
            Assert.True(Assert.IsType<DestroyObstacels>(lLoaded.challenges[2]).completed);

            Assert.Equal(Resource.Bone, Assert.Single(lLoaded.lastRunResources).resourceType);
            Assert.Equal(lProfile.purchasedAvatars, lLoaded.purchasedAvatars);
        });
    }

    [Fact]
    public void SavesRotateIntoTheBackupAndALoadTakesThePlainOrEncryptedFileElseTheBackup()
    {
        InNewDataFolder(lDataPath =>
        {
            ProfilePersistenceController lController = new ProfilePersistenceController();
            string lMainFile = Path.Combine(lDataPath, "Profile", "PlayerProfile.zrs");
            ProfileLoadRequest lRequest;
            lController.LoadProfile(out lRequest);
            // An empty folder fails with FileMissing.
            Assert.Equal(ProfileLoadRequest.Status.Failed, lRequest.status);
            Assert.Equal(ProfilePersistenceController.LoadResult.FileMissing, lRequest.failReason);

            foreach (int lCoins in new[] { 1, 2, 3 })
            {
                PlayerProfile lProfile = PlayerProfile.Create();
                lProfile.coins = lCoins;
                lController.SaveProfile(lProfile, true);
            }
            lController.LoadProfile(out lRequest);
            Assert.Equal(3, lRequest.profile.coins);
            Assert.False(lRequest.isBackup);

            // Each save moves the previous file into the backup. Once the main file is spoilt, the
            // load falls back to coins 2 from the second save and flags isBackup.
            File.WriteAllText(lMainFile, "spoilt");
            lController.LoadProfile(out lRequest);
            Assert.Equal(2, lRequest.profile.coins);
            Assert.True(lRequest.isBackup);

            PlayerProfile lPlain = PlayerProfile.Create();
            lPlain.coins = 5;
            // A main file holding plain serialized XML is still accepted and is not treated as a
            // backup.
            File.WriteAllText(lMainFile, new ProfileSerializer().SerializeProfile(lPlain));
            lController.LoadProfile(out lRequest);
            Assert.Equal(5, lRequest.profile.coins);
            Assert.False(lRequest.isBackup);

            File.WriteAllText(lMainFile, "spoilt");
            File.WriteAllText(lMainFile + ".backup", "spoilt");
            lController.LoadProfile(out lRequest);
            Assert.Equal(ProfileLoadRequest.Status.Failed, lRequest.status);
            // With both files unreadable the load fails with FileCorrupted and gives no profile.
            Assert.Equal(ProfilePersistenceController.LoadResult.FileCorrupted, lRequest.failReason);
            Assert.Null(lRequest.profile);
        });
    }

    [Fact]
    public void ACloudFileIsReadPlainOrEncryptedAndOtherwiseFailsWithItsReason()
    {
        ProfilePersistenceController lController = new ProfilePersistenceController();
        PlayerProfile lProfile = PlayerProfile.Create();
        lProfile.coins = 7;
        string lXml = new ProfileSerializer().SerializeProfile(lProfile);
        Encryptor lEncryptor = new Encryptor();

        // A cloud file is accepted both as plain XML and encrypted.
        Assert.Equal(7, lController.ParseCloudFile(lXml).profile.coins);
        Assert.Equal(7, lController.ParseCloudFile(lEncryptor.Encrypt(lXml)).profile.coins);
        Assert.Equal(ProfilePersistenceController.LoadResult.FileMissing, lController.ParseCloudFile(null).failReason);
        Assert.Equal(ProfilePersistenceController.LoadResult.FileCorrupted, lController.ParseCloudFile("spoilt").failReason);
        // Text that decrypts to valid XML of another shape fails as UnableToSerialize rather than
        // FileCorrupted.
        ProfileLoadRequest lNotAProfile = lController.ParseCloudFile(lEncryptor.Encrypt("<?xml version=\"1.0\"?><Other />"));
        Assert.Equal(ProfileLoadRequest.Status.Failed, lNotAProfile.status);
        Assert.Equal(ProfilePersistenceController.LoadResult.UnableToSerialize, lNotAProfile.failReason);
    }

    [Fact]
    public void ApplyStatsAddsCoinsAndDistanceAndRaisesRecordOnlyWhenBeaten()
    {
        PlayerProfile lProfile = PlayerProfile.Create();
        lProfile.coins = 50;
        lProfile.gems = 7;
        lProfile.totalDistance = 100f;
        lProfile.scoreRecord = 1000000;

        // The initial record of 1000000 is set well above this run's score, so the first
        // ApplyStats keeps it unchanged.
        SessionStats lStats = new SessionStats(1, lProfile.scoreRecord);
        lStats.Record(SessionStats.RecordTarget.Coins, 20);
        lStats.Record(SessionStats.RecordTarget.Distance, 30);
        lStats.Record(SessionStats.RecordTarget.Gems, 1);
        lStats.SaveResources(new List<CastleManager.PriceConstructor> { new CastleManager.PriceConstructor(Resource.Wood, 4) });

        lProfile.ApplyStats(lStats);
        // Coins add directly, 50 + 20 = 70, while gems and wood stay as they were.
        Assert.Equal(70, lProfile.coins);
        Assert.Equal(160f, lProfile.totalDistance);
        Assert.Equal(1000000, lProfile.scoreRecord);
        // Gems are added as they are picked up and resources by ProfileManager.SaveResources.
        Assert.Equal(7, lProfile.gems);
        Assert.Equal(0, lProfile.resourcesWood);

        // A record one below the run's total score is beaten, so it rises to that total.
        lProfile.scoreRecord = lStats.totalScore - 1;
        lProfile.ApplyStats(lStats);
        Assert.Equal(lStats.totalScore, lProfile.scoreRecord);
    }

    [Fact]
    public void LoadedDieNeverRollsAZeroWeight()
    {
        // Seeding makes the 2000 rolls repeat from run to run. Only Stone has a nonzero weight, so
        // every roll must give Stone.
        Host.SeedRandom(7);
        RewardGenerator.RewardGroup lGroup = new RewardGenerator.RewardGroup(
            new RewardGenerator.RewardGroup.ConstructorElement(Resource.Wood, 0),
            new RewardGenerator.RewardGroup.ConstructorElement(Resource.Stone, 5),
            new RewardGenerator.RewardGroup.ConstructorElement(Resource.Oil, 0));

        for (int i = 0; i < 2000; i++)
        {
            Assert.Equal(Resource.Stone, lGroup.Roll());
        }
    }

    [Fact]
    public void LoadedDieRollsInProportionToWeights()
    {
        Host.SeedRandom(12345);
        LoadedDie lDie = new LoadedDie(new[] { 45, 45, 10 });
        int[] lCounts = new int[3];

        for (int i = 0; i < 20000; i++)
        {
            lCounts[lDie.NextValue()]++;
        }

        // Weights 45, 45 and 10 out of 100 over 20000 rolls expect 9000, 9000 and 2000. The first
        // two may stray by 400 and the last by 300.
        Assert.InRange(lCounts[0], 8600, 9400);
        Assert.InRange(lCounts[1], 8600, 9400);
        Assert.InRange(lCounts[2], 1700, 2300);
    }
}
