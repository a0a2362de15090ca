/*
 * Checks that a Dock lights its lst_on markers one at a time, each for delay seconds, with the
 * engine advanced by hand through EngineHost.Run.
 */
using UnityEngine;
using Xunit;

public class DockTests
{
    [Fact]
    public void Dock_lights_its_markers_one_after_another()
    {
        Time.timeScale = 1f; // an earlier test may leave the game paused at its title
        var dock = new GameObject("Blastdoor").AddComponent<Dock>();
        dock.delay = 1f;
        Time.timeScale = 1f;
        dock.lst_on = new[] { new GameObject("m0"), new GameObject("m1") };
        // 1.1 s lands just past the first step. Each further second moves on by one marker, and
        // after the last marker none is lit.
        EngineHost.Run(1.1f);
        Assert.True(dock.lst_on[0].activeSelf);
        Assert.False(dock.lst_on[1].activeSelf);
        EngineHost.Run(1f);
        Assert.False(dock.lst_on[0].activeSelf);
        Assert.True(dock.lst_on[1].activeSelf);
        EngineHost.Run(1f);
        Assert.False(dock.lst_on[0].activeSelf || dock.lst_on[1].activeSelf);
        Object.Destroy(dock.gameObject);
    }
}
