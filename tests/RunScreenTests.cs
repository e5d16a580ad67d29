using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The run screen's boost icons, played on the booted game: boosts picked up where the runner runs.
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

    /// <summary>The heights of the boost icons the run screen shows.</summary>
    private static float[] BoostIcons()
    {
        return Camera.allCameras.First(_camera => _camera.name == "Run Gui").GetComponentsInChildren<Transform>()
            .Where(_item => _item.name == "Gui Boost Display" && _item.gameObject.activeInHierarchy).Select(_item => _item.position.y).ToArray();
    }
}
