using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

/// <summary>
/// The run screens' rules: the stats panel, its boost icons and pause button, the challenge
/// display's key pick-up and the monster charge lightnings. Each test gets its own resources
/// folder with the few placeholder files these screens load, and its own GUI camera.
/// </summary>
public class RunScreenTests : IDisposable
{
    private readonly string mResources = Path.Combine(Path.GetTempPath(), "RunScreenTests-" + Guid.NewGuid().ToString("N"));
    private readonly string mPreviousResources = Host.resourcesPath;
    private readonly RoadRunner mPreviousRunner = CommonObjects.runnerController;
    private readonly PickUpManager mPreviousPickUps = CommonObjects.pickupManager;
    private readonly Camera mCamera;

    public RunScreenTests()
    {
        string[] lTextures =
        {
            "Gui/Prorotype/Buttons/Button_Pause_Inactive",
            "Gui/Prorotype/Buttons/Button_SmallGreen_Inactive",
            "Gui/Prorotype/Icons/Icon_Potion",
            "Gui/Prorotype/Icons/Icon_Distance",
            "Gui/Prorotype/Challange Display/Challange Display Backpalte",
            "Gui/Prorotype/Challange Display/Icon Key",
        };
        foreach (string lTexture in lTextures)
        {
            WritePng(lTexture, 128, 128);
        }
        foreach (string lIcon in new[] { "Shield", "Magnet", "Lightning", "Multiplier" })
        {
            WritePng("Gui/Prorotype/Run Gui/StatusIndicators/StatusIndicator_" + lIcon + "_Empty", 64, 64);
            WritePng("Gui/Prorotype/Run Gui/StatusIndicators/StatusIndicator_" + lIcon + "_Full", 64, 64);
        }
        foreach (string lMaterial in new[] { "Plane Gui Material", "Alpha Gui Material", "Boost Blend Material" })
        {
            Write("Materials/Gui/" + lMaterial + ".mat", "");
        }
        Write("Gui/Font/GOTHICB.ttf", "");
        Write("Gui/Font/GOTHICB HiRes.ttf", "");
        Write("Various/Varius Mesh/Plane Mesh.prefab",
            "{\"name\":\"Plane Mesh\",\"components\":[{\"class\":\"MeshFilter\",\"sharedMesh\":{" +
            "\"vertices\":[{\"x\":-0.5,\"y\":0,\"z\":-0.5},{\"x\":0.5,\"y\":0,\"z\":-0.5},{\"x\":-0.5,\"y\":0,\"z\":0.5},{\"x\":0.5,\"y\":0,\"z\":0.5}]," +
            "\"triangles\":[0,2,1,2,3,1]}}]}");
        string lLinearCurve = "{\"class\":\"CurveConfig\",\"curve\":{\"keys\":[" +
            "{\"time\":0,\"value\":0,\"inTangent\":1,\"outTangent\":1},{\"time\":1,\"value\":1,\"inTangent\":1,\"outTangent\":1}]}}";
        Write("Gui/Prorotype/Run Gui/Animations/BoostIndicator_AlphaAnimation.asset", lLinearCurve);
        Write("Gui/Prorotype/Challange Display/Challange Display IconAnimation.asset", lLinearCurve);
        Host.resourcesPath = mResources;

        mCamera = new GameObject("Run Screen Test Camera").AddComponent<Camera>();
        mCamera.orthographic = true;
        mCamera.orthographicSize = 1;
        mCamera.nearClipPlane = -1;
        mCamera.farClipPlane = 1;
    }

    public void Dispose()
    {
        GameObject.Destroy(mCamera.gameObject);
        Host.Frame(1f / 60f);
        SetCommonObject("runnerController", mPreviousRunner);
        SetCommonObject("pickupManager", mPreviousPickUps);
        Host.resourcesPath = mPreviousResources;
        Directory.Delete(mResources, true);
    }

    [Fact]
    public void StatsPanelShowsTheSessionStats()
    {
        SetBoosts(false, false);
        StatsIndicator lStats = new StatsIndicator(mCamera, null);
        SessionStats lSessionStats = new SessionStats(1, 0);
        lSessionStats.Record(SessionStats.RecordTarget.Coins, 42);
        lSessionStats.Record(SessionStats.RecordTarget.Distance, 61.95f);

        lStats.Update(lSessionStats, 0.02f);

        // Distance 123.9 is shown truncated; the score 619 + 4200 is grouped by a space.
        string[] lTexts = mCamera.gameObject.GetComponentsInChildren<TextMesh>(true).Select(_text => _text.text).ToArray();
        Assert.Contains("42", lTexts);
        Assert.Contains("123m", lTexts);
        Assert.Contains("4 819", lTexts);
    }

    [Fact]
    public void BoostIconsShowWhileTheirBoostRunsAndCloseUpWhenOneEnds()
    {
        StatsIndicator lStats = new StatsIndicator(mCamera, null);
        lStats.UpdateGuiPositions();

        SetBoosts(true, true);
        lStats.Update(new SessionStats(1, 0), 0.02f);
        Transform[] lShown = ShownBoosts();
        Assert.Equal(2, lShown.Length);
        Assert.NotEqual(lShown[0].position.y, lShown[1].position.y, 4);
        float lTopSlotY = lShown.Max(_boost => _boost.position.y);

        // The shield ends: only the magnet is left, moved up into the top slot.
        SetBoosts(false, true);
        lStats.Update(new SessionStats(1, 0), 0.02f);
        lShown = ShownBoosts();
        Assert.Single(lShown);
        Assert.Equal(lTopSlotY, lShown[0].position.y, 4);
    }

    [Fact]
    public void OnlyATapOnThePauseButtonPauses()
    {
        SetBoosts(false, false);
        int lPauses = 0;
        StatsIndicator lStats = new StatsIndicator(mCamera, () => lPauses++);
        lStats.UpdateGuiPositions();

        lStats.ProcessInput(mCamera.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f)));
        Assert.Equal(0, lPauses);

        lStats.ProcessInput(RayAt(Find("Gui Stats Indicator Pause Button")));
        Assert.Equal(1, lPauses);
    }

    [Fact]
    public void TheKeyOfACompletedChallengeIsPickedUpOnce()
    {
        GameObject lRoot = new GameObject("Challenges");
        lRoot.transform.parent = mCamera.transform;
        GuiChallengeDisplay lDisplay = new GuiChallengeDisplay(lRoot, new CollectCoinsChallenge(300) { sessionAccumulatedValue = 300, completed = true }, true, true);

        // In the end game it fades in over its first updates.
        Assert.True(lDisplay.animateAppearance);
        Assert.Equal(0f, lDisplay.backpalteGroupTransparency);
        for (int i = 0; i < 60; i++)
        {
            lDisplay.Update(1f / 60f);
        }
        Assert.False(lDisplay.animateAppearance);
        Assert.Equal(1f, lDisplay.iconTransparency);

        Ray lButtonRay = RayAt(Find("Challenge Display PickUp Button"));
        Vector3 lKeyPosition = Find("Challenge Display Key Icon").position;
        Assert.True(lDisplay.pickUpButtonEnabled);
        Assert.True(lDisplay.RaycastPickUpButton(lButtonRay));

        Vector3 lStart;
        lDisplay.AnimateKey(out lStart);
        Assert.Equal(lKeyPosition, lStart);
        Assert.True(lDisplay.keyAnimated);
        Assert.False(lDisplay.pickUpButtonEnabled);
        Assert.False(lDisplay.RaycastPickUpButton(lButtonRay));
    }

    [Fact]
    public void OnlyACompletedChallengeShownWithThePushButtonHasAKey()
    {
        GameObject lRoot = new GameObject("Challenges");
        lRoot.transform.parent = mCamera.transform;

        GuiChallengeDisplay lUnfinished = new GuiChallengeDisplay(lRoot, new CollectCoinsChallenge(300) { sessionAccumulatedValue = 299 }, true, true);
        GuiChallengeDisplay lWithoutButton = new GuiChallengeDisplay(lRoot, new CollectCoinsChallenge(300) { sessionAccumulatedValue = 300, completed = true }, true, false);

        Assert.False(lUnfinished.pickUpButtonEnabled);
        Assert.False(lWithoutButton.pickUpButtonEnabled);
        Assert.Null(Find("Challenge Display PickUp Button"));
        Assert.False(lUnfinished.RaycastPickUpButton(RayAt(Find("Challenge Display Key Icon"))));
    }

    [Fact]
    public void LightningsAreFullUpToTheCharges()
    {
        GameObject lRoot = new GameObject("Monster Panel");
        lRoot.transform.parent = mCamera.transform;
        MonsterLightningIndicator lIndicator = new MonsterLightningIndicator(lRoot);

        lIndicator.displayedCharges = 3;
        lIndicator.displayedCharges = 2;

        string[] lIcons = lRoot.GetComponentsInChildren<MeshRenderer>(true)
            .OrderBy(_icon => _icon.transform.localPosition.x)
            .Select(_icon => _icon.material.GetTexture("_MainTex").name).ToArray();
        Assert.Equal(new[] { "StatusIndicator_Lightning_Full", "StatusIndicator_Lightning_Full", "StatusIndicator_Lightning_Empty",
                             "StatusIndicator_Lightning_Empty", "StatusIndicator_Lightning_Empty" }, lIcons);
    }

    /// <summary>
    /// Gives CommonObjects a runner and a pickup manager, made without their constructors (which
    /// need the whole game), whose shield and magnet boosts run or not, both half way through.
    /// </summary>
    private static void SetBoosts(bool iShield, bool iMagnet)
    {
        RoadRunner lRunner = (RoadRunner)RuntimeHelpers.GetUninitializedObject(typeof(RoadRunner));
        SetField(lRunner, "mShieldBoostActive", iShield);
        SetField(lRunner, "mShieldBoostTimer", 2.5f);
        PickUpManager lPickUps = (PickUpManager)RuntimeHelpers.GetUninitializedObject(typeof(PickUpManager));
        SetField(lPickUps, "mMagnetBoostEnabled", iMagnet);
        SetField(lPickUps, "mMagnetBoostTimer", 2.5f);
        SetCommonObject("runnerController", lRunner);
        SetCommonObject("pickupManager", lPickUps);
    }

    private static void SetField(object iTarget, string iName, object iValue)
    {
        iTarget.GetType().GetField(iName, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(iTarget, iValue);
    }

    private static void SetCommonObject(string iName, object iValue)
    {
        typeof(CommonObjects).GetProperty(iName, BindingFlags.Static | BindingFlags.Public).SetValue(null, iValue);
    }

    private Transform[] ShownBoosts()
    {
        return mCamera.gameObject.GetComponentsInChildren<Transform>(false).Where(_item => _item.name == "Gui Boost Display").ToArray();
    }

    private Transform Find(string iName)
    {
        return mCamera.gameObject.GetComponentsInChildren<Transform>(true).FirstOrDefault(_item => _item.name == iName);
    }

    private Ray RayAt(Transform iTarget)
    {
        return mCamera.ScreenPointToRay(mCamera.WorldToScreenPoint(iTarget.position));
    }

    private void WritePng(string iPath, int iWidth, int iHeight)
    {
        // The signature and the IHDR size are all the engine stand-in reads of a PNG.
        List<byte> lBytes = new List<byte> { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' };
        lBytes.AddRange(BitConverter.GetBytes(iWidth).Reverse());
        lBytes.AddRange(BitConverter.GetBytes(iHeight).Reverse());
        string lFile = Path.Combine(mResources, iPath + ".png");
        Directory.CreateDirectory(Path.GetDirectoryName(lFile));
        File.WriteAllBytes(lFile, lBytes.ToArray());
    }

    private void Write(string iPath, string iText)
    {
        string lFile = Path.Combine(mResources, iPath);
        Directory.CreateDirectory(Path.GetDirectoryName(lFile));
        File.WriteAllText(lFile, iText);
    }
}
