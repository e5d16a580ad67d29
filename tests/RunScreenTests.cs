using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The run screen's boost icons and monster panel, played on the booted game: boosts picked up
/// where the runner runs, the monster button tapped as a player taps it.
/// </summary>
[Collection(BootedGame.Collection)]
public class RunScreenTests
{
    [Fact]
    public void BoostIconsShowWhileTheirBoostRunsAndCloseUpWhenOneEnds()
    {
        BootedGame.StartRun();
        // A shield, then a second later a magnet: each lasts five seconds.
        BootedGame.Collect(PickUp.Type.Shield);
        BootedGame.Play(1f);
        BootedGame.Collect(PickUp.Type.Magnet);
        float[] lShown = BoostIcons();
        Assert.Equal(2, lShown.Length);
        Assert.NotEqual(lShown[0], lShown[1], 3);

        // The shield ends: only the magnet is left, moved up into the top slot.
        BootedGame.Play(4.2f);
        Assert.Equal(lShown.Max(), Assert.Single(BoostIcons()), 3);
        BootedGame.Play(1.5f);
        Assert.Empty(BoostIcons());
        BootedGame.EndRun();
    }

    /// <summary>
    /// The monster panel slides in three seconds into a run, each step with a backplate mesh that
    /// replaces the last; in monster mode a tap flashes the rays in the screen's corners, which fade
    /// out and are hidden again, at 240 frames a second too.
    /// </summary>
    [Fact]
    public void TheMonsterPanelSlidesInAndAMonsterTapFlashesTheCorners()
    {
        BootedGame.StartRun();
        BootedGame.Play(1.5f);
        MeshFilter lBackplate = RunGui().GetComponentsInChildren<MeshFilter>().First(_filter => _filter.name == "Gui MonsterIndicator Backplate");
        Mesh lMesh = lBackplate.sharedMesh;
        float lHeight = lBackplate.transform.position.y;
        BootedGame.Play(1f);
        Assert.True(lBackplate.transform.position.y > lHeight, "the panel did not slide in");
        Assert.True(lMesh == null, "the replaced backplate mesh is left");

        for (int i = 0; i < 3; i++)
        {
            BootedGame.Tap("Gui Monster Button Charges");
        }
        BootedGame.Play(0.5f);
        BootedGame.Touch(new Vector2(Screen.width / 2f, Screen.height / 2f), Vector2.zero);
        Host.Frame(1f / 240f);
        Assert.Equal(4, Rays());
        for (int i = 0; i < 240; i++)
        {
            Host.Frame(1f / 240f);
        }
        Assert.Equal(0, Rays());
        BootedGame.EndRun();
    }

    private static Camera RunGui()
    {
        return Camera.allCameras.First(_camera => _camera.name == "Run Gui");
    }

    /// <summary>How many of the monster tap's corner rays the run screen shows.</summary>
    private static int Rays()
    {
        return RunGui().GetComponentsInChildren<Transform>().Count(_item => _item.name.StartsWith("SwiftFxOverlay "));
    }

    /// <summary>The heights of the boost icons the run screen shows.</summary>
    private static float[] BoostIcons()
    {
        return Camera.allCameras.First(_camera => _camera.name == "Run Gui").GetComponentsInChildren<Transform>()
            .Where(_item => _item.name == "Gui Boost Display" && _item.gameObject.activeInHierarchy).Select(_item => _item.position.y).ToArray();
    }
}
