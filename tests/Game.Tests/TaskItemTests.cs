using System;
using System.Linq;
using Balance;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Tasks on props, QTE decisions, items and equipment in the world the session builds.</summary>
    public class TaskItemTests
    {
        private static void Frames(int count, Func<bool> until = null)
        {
            for (int i = 0; i < count && (until == null || !until()); i++)
                EngineHost.Frame();
        }

        [Fact]
        public void HeroSearchingTheLockerGetsTheRation()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var locker = R.game.world.AllProps.First(p => p.Props.name == "Loot_Locker" && p.Tasks.Any());
                var hero = (Hero)R.game.world.squad.Heroes.First().Instance;
                SceneObj<CharacterMoveController>.SceneInstance.CurrentCharacter = hero;
                locker.room.IsAvailable = true;
                var locator = locker.Instance.Locator;
                Assert.True(locator != null, string.Join(";", R.game.world.AllProps.Where(p => p.Props.name == "Loot_Locker").Select(p => p.room.Tag.name + " " + p.room.IsAvailable + " " + p.Instance.gameObject.activeSelf + " " + p.Tasks.Count)) + " heroes in " + string.Join(",", R.game.world.squad.Heroes.Select(h => h.CurrentRoom?.Tag.name + " " + h.CurrentRoom?.IsAvailable)));
                var task = locker.Tasks.First();
                locator.StartTask(task, hero);
                Frames(20, () => hero.Entity.PotentialTask != null);
                Assert.Equal(task, hero.Entity.PotentialTask);
                Frames(2000, () => hero.Entity.Items.ReadableItems.Any(i => i.item.name == "Ration"));
                Assert.Contains(hero.Entity.Items.ReadableItems, i => i.item.name == "Ration");
            });
        }
    }
}
