using System.Linq;
using Balance;
using Example;
using UnityEngine;
using Xunit;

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
                Assert.False(GameOverUI.active);

                boris.stats[StatType.Health].value = 0;
                for (int frame = 0; frame < 300 && !GameOverUI.active; frame++)
                    EngineHost.Frame();
                Assert.Equal(CharacterState.StateType.Anabiosis, boris.Instance.CurrentState);
                Assert.True(GameOverUI.active);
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
                WorldSessionTests.RunGameSeconds(0.1);
                foreach (var furnace in room.Props.OfType<FurnaceEntity>())
                    furnace.Fuel = 0;

                // The generator stands idle until it is fuelled.
                Assert.Equal("Idle", generator.CurrentState.Name);
                Assert.False(room.IsLightOn);
                Members.Set(Members.Set(new ChangeFuelAction(), "operation", ChangeFuelAction.Operation.Plus), "value", 50f).Action(generator);
                WorldSessionTests.RunGameSeconds(10);
                Assert.Equal("Working", generator.CurrentState.Name);
                Assert.Equal(20f, room.Temperature, 2);
                Assert.True(building.Rooms.Append(building.StreetRoom).All(r => r.IsLightOn));

                generator.Fuel = 0;
                Assert.Equal("Idle", generator.CurrentState.Name);
                Assert.True(building.Rooms.Append(building.StreetRoom).All(r => !r.IsLightOn));
                WorldSessionTests.RunGameSeconds(16);
                Assert.Equal(room.BaseTemperature, room.Temperature, 2);
            });
        }
    }
}
