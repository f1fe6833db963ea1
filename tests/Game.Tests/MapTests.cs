/*
 * Checks that the M key toggles the world map window through GamePanel. Opening the map makes it
 * the panel's current window, stops the game scheduler and fills the minimap's zone and camera
 * outlines with points. A second tap closes the window, clears the current window and restarts the
 * scheduler.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.HeroControlTests;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    /// <summary>The map window and its minimap as the world scene joins them.</summary>
    public class MapTests
    {
        [Fact]
        public void MapKeyOpensTheMapWhichPausesAndClosesItAgain()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                // Ten frames let the world scene settle before the map key is tapped.
                Frames(10);
                var panel = SceneObj<GamePanel>.SceneInstance;
                Assert.False(panel.mapWindow.gameObject.activeSelf);

                Tap(KeyCode.M);
                Frames(5);
                Assert.True(panel.mapWindow.gameObject.activeSelf);
                Assert.Same(panel.mapWindow, panel.CurrentWindow);
                Assert.True(R.game.scheduler.IsStopped());
                var map = panel.mapWindow.GetComponentInChildren<MiniMapUI>();
                // Both point lists are checked as non-empty only; their exact values depend on the
                // generated world.
                Assert.NotEmpty(map.zonesRenderer.Points);
                Assert.NotEmpty(map.cameraWindow.Points);

                Tap(KeyCode.M);
                Frames(5);
                Assert.False(panel.mapWindow.gameObject.activeSelf);
                Assert.Null(panel.CurrentWindow);
                Assert.False(R.game.scheduler.IsStopped());
            });
        }
    }
}
