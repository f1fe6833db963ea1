using System.Linq;
using Balance;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Survival on the clock: a furnace heats its room, the heroes' warmth moves towards
    /// the room's temperature, the modifier actions change the rates the clock reads.</summary>
    public class SurvivalTests
    {
        private static void RunFrames(int frames)
        {
            for (int frame = 0; frame < frames; frame++)
                EngineHost.Frame();
        }

        /// <summary>An action read from balance JSON, as the balance loader reads it.</summary>
        private static ICharacterModifyAction Action(string json)
        {
            FullSerializer.fsData data;
            FullSerializer.fsJsonParser.Parse(json, out data).AssertSuccess();
            ICharacterModifyAction value = null;
            new FullSerializer.fsSerializer().TryDeserialize(data, ref value).AssertSuccess();
            return value;
        }

        private static double Warmth(CharacterEntity hero)
        {
            return hero.stats[StatType.Warmth].value;
        }

        [Fact]
        public void FurnaceHeatsTheHeroesRoomAndTheHeroesCoolTowardsIt()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var furnace = R.game.world.CurrentZone.AllProps.OfType<FurnaceEntity>().First();
                var room = furnace.room;
                var anna = R.game.world.squad.Heroes[0];
                foreach (var hero in R.game.world.squad.Heroes)
                    hero.Instance.TeleportTo(furnace.Instance.transform.position);

                RunFrames(600);
                Assert.Equal("Working", furnace.CurrentState.Name);
                Assert.Equal(40f, furnace.Temperature);
                Assert.True(furnace.Fuel < 50f);
                Assert.Same(room, anna.CurrentRoom);
                // Warmer than the heroes alone make it.
                Assert.True(room.Temperature > anna.Temperature);
                // Warmer than the room, the heroes lose warmth, but not below the room.
                Assert.InRange(Warmth(anna), room.Temperature, 99.9);

                // Out of fuel, the furnace goes idle and cools, and so does the room.
                furnace.Fuel = 0;
                Assert.Equal("Idle", furnace.CurrentState.Name);
                float warm = room.Temperature;
                RunFrames(300);
                Assert.Equal(0f, furnace.Temperature);
                Assert.True(room.Temperature < warm);
            });
        }

        [Fact]
        public void WarmthMovesTowardsTheRoomAtTheCoolingOrWarmingRate()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var anna = R.game.world.squad.Heroes[0];
                var boris = R.game.world.squad.Heroes[1];
                // Anna cools twice as fast: the increase divides the modifier by 0.5.
                anna.HandleAction(Action("{ \"$type\": \"Balance.ChangeCoolingRateModifierAction\", \"increase\": true, \"coolingRateModifier\": 0.5 }"));
                Assert.Equal(2f, anna.coolingRateModifier);
                RunFrames(100);
                double annaLoss = 100 - Warmth(anna), borisLoss = 100 - Warmth(boris);
                Assert.True(borisLoss > 0);
                Assert.InRange(annaLoss / borisLoss, 1.95, 2.05);

                // Below the room, warmth rises at the warmth rate, and never past the room.
                anna.stats[StatType.Warmth].value = 0;
                anna.stats[StatType.WarmthRate].value = 10;
                RunFrames(300);
                Assert.InRange(Warmth(anna), anna.CurrentRoom.Temperature - 0.5, anna.CurrentRoom.Temperature);
                boris.stats[StatType.Warmth].value = 0;
                RunFrames(50);
                Assert.InRange(Warmth(boris), 0.001, anna.CurrentRoom.Temperature - 1);
            });
        }

        [Fact]
        public void SpeedCriticalHealthAndRunningActionsChangeWhatTheHeroReads()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var anna = R.game.world.squad.Heroes[0];
                float speed = anna.Instance.CurrentSpeed;
                anna.HandleAction(Action("{ \"$type\": \"Balance.ChangeSpeedAction\", \"changeType\": \"Decrease\", \"speedMultiplier\": 0.5 }"));
                Assert.Equal(speed / 2, anna.Instance.CurrentSpeed, 4);
                anna.HandleAction(Action("{ \"$type\": \"Balance.ChangeSpeedAction\", \"changeType\": \"Increase\", \"speedMultiplier\": 0.5 }"));
                Assert.Equal(speed, anna.Instance.CurrentSpeed, 4);

                anna.HandleAction(Action("{ \"$type\": \"Balance.ChangeCriticalHealthConsumptionAction\", \"increase\": false, \"consumptionMultiplier\": 0.5 }"));
                Assert.Equal(0.5f, anna.criticalHealthModifier);
                // Freeze stops the consumption and leaves the modifier as it was.
                anna.HandleAction(Action("{ \"$type\": \"Balance.ChangeCriticalHealthConsumptionAction\", \"complex\": true, \"operation\": \"Freeze\", \"freeze\": true }"));
                Assert.True(anna.FreezeCriticalHealth);
                Assert.Equal(0f, ((Character)anna.Instance).CriticalHealthConsumption);
                Assert.Equal(0.5f, anna.criticalHealthModifier);

                Assert.True(anna.CanRun);
                anna.HandleAction(Action("{ \"$type\": \"Balance.RestrictRunning\", \"canRun\": false }"));
                Assert.False(anna.CanRun);
                anna.HandleAction(Action("{ \"$type\": \"Balance.RestrictRunning\", \"canRun\": true }"));
                Assert.True(anna.CanRun);
            });
        }
    }
}
