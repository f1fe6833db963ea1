/*
 * Runs one world session and drives the dev console opened from the game panel. Each console
 * button is pressed in turn, and the test checks its effect on the game settings, rooms,
 * colliders, time scale, the selected hero's health and the zone's anomaly. The cheat flags and
 * Time.timeScale are shared game state, so the finally block puts them back even when an assertion
 * fails.
 */
using System.Linq;
using Balance;
using UnityEngine;
using Xunit;
using static Game.Tests.HeroControlTests;
using static Game.Tests.MenuTests;
using static Game.Tests.ListenerTests;

namespace Game.Tests
{
    /// <summary>The dev console's world commands, the cheat manager and the cheat panel as the
    /// world scene joins them.</summary>
    public class DevConsoleWorldTests
    {
        [Fact]
        public void DevPanelCommandsReachTheWorld()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                Frames(10);
                var panel = SceneObj<GamePanel>.SceneInstance;
                // Pressing the panel's dev button brings up the console, which is then found among
                // the panel's children.
                Click(panel, "DevButton");
                var console = panel.GetComponentInChildren<DevConsoleUI>();
                // Kept so the finally block can clear the flags the console sets.
                var cheats = SingletonComponent<GameBalanceSingletones>.Instance.CheatSettings;
                try
                {
                    // Set by the console, read by the dialog action through the game settings.
                    console.HideDialog = true;
                    var action = new ShowDialogAction();
                    // The phrase key is private, so reflection gives the action a phrase to show.
                    typeof(ShowDialogAction).GetField("phraseKey", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(action, "cold_here");
                    R.game.world.squad.Heroes.First().HandleAction(action);
                    Frames(5);
                    // With HideDialog set, no dialog icon appears under the panel, even five
                    // frames after the action.
                    Assert.Null(panel.GetComponentInChildren<DialogTooltipIcon>());
                    Tap(KeyCode.BackQuote);
                    Click(console, "Console/GodMode");
                    Click(console, "Console/FastTasks");
                    Assert.True(B.gameSettings.cheats.isGodMode && B.gameSettings.cheats.isFastTasks);

                    Click(console, "Console/Roofs");
                    Assert.All(R.game.world.AllRooms, room => Assert.True(room.IsAvailable));

                    // Records each box collider's trigger flag beforehand, so the Obstacles button
                    // can be checked as flipping every one of them.
                    var colliders = Object.FindObjectsOfType<BoxCollider>().ToDictionary(c => c, c => c.isTrigger);
                    Assert.NotEmpty(colliders);
                    Click(console, "Console/Obstacles");
                    Assert.All(colliders, pair => Assert.NotEqual(pair.Value, pair.Key.isTrigger));

                    Click(console, "Console/timeX2");
                    // timeX2 sets the scale to 2. The minus key then lowers it to 1.8, compared to
                    // three decimals for float error.
                    Assert.Equal(2f, Time.timeScale);
                    Tap(KeyCode.Minus);
                    Assert.Equal(1.8f, Time.timeScale, 3);

                    Click(console, "Console/StatsButton");
                    Click(console, "Console/LightButton");
                    Assert.True(console.transform.Find("Stats").gameObject.activeSelf && console.transform.Find("Light").gameObject.activeSelf);

                    Click(console, "Cheats");
                    Click(console, "CheatPanel/Anabiosis");
                    // Anabiosis drops the selected hero's health to zero.
                    Assert.Equal(0f, (float)InputController.CurrentCharacter.Entity.stats[StatType.Health].value);

                    float anomaly = R.game.world.CurrentZone.Anomaly.Value;
                    Click(console, "AddAnomaly");
                    // AddAnomaly raises the current zone's anomaly by 0.1.
                    Assert.Equal(anomaly + 0.1f, R.game.world.CurrentZone.Anomaly.Value, 3);
                }
                finally
                {
                    // The chained assignment clears all three cheat flags.
                    cheats.hideDialog = cheats.isGodMode = cheats.isFastTasks = false;
                    Time.timeScale = 1f;
                }
            });
        }
    }
}
