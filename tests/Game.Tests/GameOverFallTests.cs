/*
 * Runs the game clock in a started world and checks what it does to heroes and to a generator's
 * room. Heroes at zero health fall into anabiosis, and the last fall raises the game-over window.
 * A saved anabiosis countdown resumes after Continue and still ends in death. A fuelled generator
 * heats its room and lights its whole building until its fuel runs out. Each test runs on the main
 * thread, and the two that reach the menu register the menu scene with EngineHost before starting
 * the world.
 */
using System.Linq;
using Balance;
using Example;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.ListenerTests;

namespace Game.Tests
{
    /// <summary>Heroes lost on the clock and the generator's heat and light in the running world.</summary>
    public class GameOverFallTests
    {
        [Fact]
        public void HeroesWhoseHealthRunsOutFallOnTheClockAndTheLastFallEndsTheGame()
        {
            MainThread.Run(() =>
            {
                EngineHost.RegisterScene(MenuScene.Name, MenuScene.Build);
                WorldSessionTests.StartWorld();
                var anna = R.game.world.squad.Heroes[0];
                var boris = R.game.world.squad.Heroes[1];
                // The clock reads Anna's health at zero: she falls into anabiosis, Boris still stands.
                anna.stats[StatType.Health].value = 0;
                WorldSessionTests.RunGameSeconds(1);
                Assert.Equal(CharacterState.StateType.Anabiosis, anna.Instance.CurrentState);
                Assert.True(anna.Instance.IsFallen);
                // One fallen hero out of two does not end the game.
                Assert.False(GameOverUI.active);

                boris.stats[StatType.Health].value = 0;
                // Steps frames one at a time, at most 300, and stops as soon as the game-over
                // window is active.
                for (int frame = 0; frame < 300 && !GameOverUI.active; frame++)
                    EngineHost.Frame();
                Assert.Equal(CharacterState.StateType.Anabiosis, boris.Instance.CurrentState);
                Assert.True(GameOverUI.active);
            });
        }

        [Fact]
        public void AHeroSavedInAnabiosisContinuesHisCountdownFromTheSaveAndStillDies()
        {
            MainThread.Run(() =>
            {
                EngineHost.RegisterScene(MenuScene.Name, MenuScene.Build);
                WorldSessionTests.StartWorld();
                var exceptions = new System.Collections.Generic.List<string>();
                // Collects logged exceptions, except those whose trace passes through an OnDestroy
                // method.
                Application.LogCallback collect = (message, trace, type) => { if (type == LogType.Exception && !trace.Contains(".OnDestroy(")) exceptions.Add(message + trace); };
                try
                {
                    R.game.world.squad.Heroes[1].stats[StatType.Health].value = 0;
                    WorldSessionTests.RunGameSeconds(5);
                    // The fuel left after 5 seconds of anabiosis is the countdown value the save
                    // must keep.
                    float fuel = R.game.world.squad.Heroes[1].AnabiosisEntity.Fuel;
                    Assert.True(fuel < 100);
                    // Esc, Exit, Yes saves; the main menu's Continue loads the save. The logo
                    // was shown at the start of the run.
                    typeof(LogoScene).GetField("Shown", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, true);
                    Tap(KeyCode.Escape);
                    Click(Get<ControlModal>(SceneObj<GamePanel>.SceneInstance, "inGameMenu"), "Exit");
                    Click(MessageBox(out string message), "Yes");
                    Frames(5);
                    // The collector is attached only now, so exceptions from saving and leaving
                    // are not counted.
                    Application.logMessageReceived += collect;
                    Click(Get<ButtonWithBrackets>(Menu, "continueButton").gameObject);
                    WorldSessionTests.RunUntilReloaded();
                    var boris = R.game.world.squad.Heroes[1];
                    Assert.Equal(CharacterState.StateType.Anabiosis, boris.Instance.CurrentState);
                    // After the load the fuel is at most the saved value and less than one unit
                    // below it.
                    Assert.True(boris.AnabiosisEntity.Fuel <= fuel && boris.AnabiosisEntity.Fuel > fuel - 1);
                    WorldSessionTests.RunGameSeconds(5);
                    // Five more seconds take it more than 4 units lower, so the countdown runs
                    // again after the load.
                    Assert.True(boris.AnabiosisEntity.Fuel < fuel - 4);
                    var slider = Object.FindObjectsOfType<CharacterIconBaseUI>().Where(icon => icon.CurrentCharacter == boris.Instance)
                        .Select(icon => Get<UnityEngine.UI.Image>(icon, "anabiosisSlider")).Single();
                    // Single requires exactly one icon for Boris; its anabiosis slider is shown
                    // and filled to the normalized fuel, within two decimals.
                    Assert.True(slider.isActiveAndEnabled);
                    Assert.Equal(boris.AnabiosisEntity.NormalizeFuel, slider.fillAmount, 2);

                    // Near the end of his countdown he dies, as he would have before the save.
                    boris.AnabiosisEntity.Fuel = 1;
                    WorldSessionTests.RunGameSeconds(2);
                    // With 1 fuel left, two seconds are enough for him to die, with no exception
                    // logged since the load.
                    Assert.True(boris.Instance.IsDead);
                    Assert.Empty(exceptions);
                }
                finally
                {
                    // Runs even when an assertion fails, so the log handler and the world do not
                    // carry over into later tests.
                    Application.logMessageReceived -= collect;
                    GameSessionControllersAggregator.ClearWorld();
                }
            });
        }

        [Fact]
        public void GeneratorWarmsItsRoomAndLightsItsBuildingUntilItsFuelRunsOut()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var generator = R.game.world.CurrentZone.AllProps.OfType<GeneratorEntity>().First();
                var room = generator.room;
                var building = room.Building;
                // The heroes and a furnace warm a room too: the heroes go to another building, the
                // room's furnaces go out.
                var elsewhere = R.game.world.CurrentZone.AllProps.First(p => p.room != null && p.room.Building != building);
                foreach (var hero in R.game.world.squad.Heroes)
                    hero.Instance.TeleportTo(elsewhere.Instance.transform.position);
                // A tenth of a second runs before the furnaces in the generator's room are
                // emptied.
                WorldSessionTests.RunGameSeconds(0.1);
                foreach (var furnace in room.Props.OfType<FurnaceEntity>())
                    furnace.Fuel = 0;

                // The generator stands idle until it is fuelled.
                Assert.Equal("Idle", generator.CurrentState.Name);
                Assert.False(room.IsLightOn);
                // Members.Set fills the action's operation and value fields by name, and the
                // action adds 50 fuel to the generator.
                Members.Set(Members.Set(new ChangeFuelAction(), "operation", ChangeFuelAction.Operation.Plus), "value", 50f).Action(generator);
                WorldSessionTests.RunGameSeconds(10);
                Assert.Equal("Working", generator.CurrentState.Name);
                // After 10 seconds the room is at 20 degrees, to two decimals.
                Assert.Equal(20f, room.Temperature, 2);
                // Every room of the building, its street room included, is lit.
                Assert.True(building.Rooms.Append(building.StreetRoom).All(r => r.IsLightOn));

                generator.Fuel = 0;
                // Setting Fuel to 0 puts the generator back to Idle and turns off the whole
                // building's light at once, with no frame run.
                Assert.Equal("Idle", generator.CurrentState.Name);
                Assert.True(building.Rooms.Append(building.StreetRoom).All(r => !r.IsLightOn));
                WorldSessionTests.RunGameSeconds(16);
                // Sixteen seconds later the room has cooled back to its base temperature.
                Assert.Equal(room.BaseTemperature, room.Temperature, 2);
            });
        }
    }
}
