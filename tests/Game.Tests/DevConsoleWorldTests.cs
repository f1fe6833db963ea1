using System.Linq;
using Balance;
using UnityEngine;
using Xunit;
using static Game.Tests.HeroControlTests;
using static Game.Tests.MenuTests;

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
                panel.ShowDevPanel();
                var console = panel.GetComponentInChildren<DevConsoleUI>();
                var cheats = SingletonComponent<GameBalanceSingletones>.Instance.CheatSettings;
                try
                {
                    // Set by the console, read by the dialog action through the game settings.
                    console.HideDialog = true;
                    var action = new ShowDialogAction();
                    typeof(ShowDialogAction).GetField("phraseKey", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(action, "cold_here");
                    R.game.world.squad.Heroes.First().HandleAction(action);
                    Frames(5);
                    Assert.Null(panel.GetComponentInChildren<DialogTooltipIcon>());
                    console.SetGodMode(true);
                    console.SetFastTasks(true);
                    Assert.True(B.gameSettings.cheats.isGodMode && B.gameSettings.cheats.isFastTasks);

                    console.RemoveAllRoofs();
                    Assert.All(R.game.world.AllRooms, room => Assert.True(room.IsAvailable));

                    var colliders = Object.FindObjectsOfType<BoxCollider>().ToDictionary(c => c, c => c.isTrigger);
                    Assert.NotEmpty(colliders);
                    console.AddRemoveAllObstacles();
                    Assert.All(colliders, pair => Assert.NotEqual(pair.Value, pair.Key.isTrigger));

                    console.timeX2();
                    Assert.Equal(2f, Time.timeScale);
                    Tap(KeyCode.Minus);
                    Assert.Equal(1.8f, Time.timeScale, 3);

                    var cheatPanel = panel.GetComponentInChildren<CheatPanelUI>(true);
                    cheatPanel.Anabiosis();
                    Assert.Equal(0f, (float)InputController.CurrentCharacter.Entity.stats[StatType.Health].value);

                    float anomaly = R.game.world.CurrentZone.Anomaly.Value;
                    panel.GetComponentInChildren<QuestDebugListUI>().AddAnomaly();
                    Assert.Equal(anomaly + 0.1f, R.game.world.CurrentZone.Anomaly.Value, 3);
                }
                finally
                {
                    cheats.hideDialog = cheats.isGodMode = cheats.isFastTasks = false;
                    Time.timeScale = 1f;
                }
            });
        }
    }
}
