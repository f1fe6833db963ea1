/*
 * Each test drives the running game on the main thread and checks what task and story actions do
 * to it. A test first builds a world, either at a locker with two heroes through StartAtLocker or
 * as a whole session through WorldSessionTests.StartWorld. It then builds actions by writing their
 * private fields through Set and Enum, both of which return their target so the calls can nest.
 * The actions run through Choose, as a story choice selected on R.game.story, or through
 * ForHeroes, as a character action bridged into such a choice. Frames or game seconds then advance
 * before the asserts read entities, scene objects found by type, and log messages. All the state
 * they touch is the global R.game and the live scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Balance;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.TaskItemTests;
using static Game.Tests.Members;

namespace Game.Tests
{
    /// <summary>Tasks restarted on the clock, the task buttons' refusals, the loot tooltip, and the
    /// story's and characters' actions as the world session runs them.</summary>
    public class ActionsTests
    {
        private static string Tooltip()
        {
            var tooltip = UnityEngine.Object.FindObjectOfType<GlobalTextTooltip>();
            // FindObjectOfType finds one tooltip in the scene, so this returns the text of that
            // tooltip's first Text child, or null while no tooltip exists.
            return tooltip == null ? null : tooltip.GetComponentInChildren<Text>().text;
        }

        [Fact]
        public void RepeatedTaskRestartsOnTheClockUntilItsLastRun()
        {
            MainThread.Run(() =>
            {
                var (locker, anna, _) = StartAtLocker();
                // A copy of the loaded asset is made so that setting repeatCount to 2 leaves the
                // asset that Resources.Load shares untouched.
                var twice = Set(UnityEngine.Object.Instantiate(Resources.Load<Task>("World/Search")), "repeatCount", 2);
                var task = new TaskInstance(twice, locker);
                // The locker's tasks are swapped for this one instance, and the locator is rebuilt
                // so its buttons and StartTask see the new list.
                locker.Tasks.Clear();
                locker.Tasks.Add(task);
                locker.Instance.UpdateTaskLocator(locker.Tasks);

                locker.Instance.Locator.StartTask(task, anna);
                // The wait ends once the first run is counted. The five further frames, under a
                // condition that never holds, let the restart settle before the checks.
                Frames(2000, () => task.RepeatedCount == 1);
                Frames(5, () => false);
                // After a run that is not the last, the hero is free, the same instance stays on
                // the holder, and its lifetime is back to full.
                Assert.Null(anna.Entity.ActiveTask);
                Assert.Same(task, locker.Tasks.Single());
                Assert.Equal(task.lifeTime.time, task.lifeTime.remainTime);

                locker.Instance.Locator.StartTask(task, anna);
                Frames(2000, () => task.RepeatedCount == 2);
                Frames(5, () => false);
                // After the second of two runs, the task leaves the holder.
                Assert.Empty(locker.Tasks);
            });
        }

        [Fact]
        public void TaskButtonRefusesABusyHeroAndABlockedHolder()
        {
            MainThread.Run(() =>
            {
                var (locker, anna, boris) = StartAtLocker();
                // The locker holds the Search task alone at the start, so Single finds it.
                var search = locker.Tasks.Single();
                var other = new TaskInstance(Resources.Load<Task>("World/SearchDesk"), locker);
                locker.Tasks.Add(other);
                locker.Instance.UpdateTaskLocator(locker.Tasks);
                locker.Instance.Locator.StartTask(search, anna);
                Frames(2000, () => anna.Entity.ActiveTask == search);
                // A task already running on the locker blocks it for its other tasks.
                Assert.True(locker.IsBlocked);
                // This is the button of the second task, which the running search blocks.
                var button = locker.Instance.Locator.TaskButtons.Single(b => b.CurrentTask == other);

                // Anna is busy, so the click only shows the busy tooltip and her search keeps
                // running.
                button.Click(anna);
                EngineHost.Frame();
                Assert.Equal(LC.T("hero_busy_description"), Tooltip());
                Assert.Same(search, anna.Entity.ActiveTask);

                // Boris is free, but the holder is blocked, so he is refused with another message
                // and gets no potential task.
                button.Click(boris);
                EngineHost.Frame();
                Assert.Equal(LC.T("task_is_blocked"), Tooltip());
                Assert.Null(boris.Entity.PotentialTask);
            });
        }

        [Fact]
        public void FoundLootShowsItsTooltipByTheHeroAndByHisPortraitUntilItFades()
        {
            MainThread.Run(() =>
            {
                var (locker, anna, _) = StartAtLocker();
                locker.Instance.Locator.StartTask(locker.Tasks.Single(), anna);
                Frames(2000, () => UnityEngine.Object.FindObjectsOfType<FindLootTooltip>().Any());
                var tooltips = UnityEngine.Object.FindObjectsOfType<FindLootTooltip>();
                // One tooltip shows by the hero and one by her portrait, and each reads the coat's
                // caption followed by " + 1".
                Assert.Equal(2, tooltips.Length);
                Assert.All(tooltips, t => Assert.Contains(t.GetComponentsInChildren<Text>(), x => x.text == Resources.Load<Item>("World/Coat").Caption + " + 1"));
                // The tooltips fade on their own. The test waits until none is left in the scene.
                Frames(2000, () => !UnityEngine.Object.FindObjectsOfType<FindLootTooltip>().Any());
                Assert.Empty(UnityEngine.Object.FindObjectsOfType<FindLootTooltip>());
            });
        }

        private static T Enum<T>(T target, string member, string value)
        {
            // The field is looked up as a private instance field. A wrong name leaves field null
            // and the next line throws, and a value that is not a member of the enum makes
            // Enum.Parse throw.
            var field = target.GetType().GetField(member, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            field.SetValue(target, System.Enum.Parse(field.FieldType, value));
            return target;
        }

        private static void Choose(params IStoryEventAction[] actions)
        {
            // The actions are written into a new choice's private actions field, and selecting the
            // choice on the game's story runs them at once, which is why the tests assert right
            // after Choose.
            Set(new StoryEventChoise(), "actions", actions).Select(R.game.story);
        }

        [Fact]
        public void StoryActionsChangeTheirSelectedPropsAndLogTheAnomaly()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                // This selector picks the props whose description is the Loot_Locker asset.
                var lockers = Set(new TaskHolderSelector.CurrentPropSelector(), "props", new List<CommonProps> { Resources.Load<CommonProps>("World/Loot_Locker") });
                var desk = Resources.Load<Task>("World/SearchDesk");
                var addDesk = Enum(Set(new ChangeTasksAction(), "tasks", new[] { desk }), "changeType", "Add");
                var idle = Set(new SetStateAction(), "state", "Idle");
                // Three nested Set calls fill selector, action and onlyProp on one action: any
                // furnace selected is to go Idle, and onlyProp limits that to one of them.
                var furnaceOn = Set(Set(Set(new StoryEventSetStateAction(), "selector", new TaskHolderSelector.FurnaceSelector()), "action", idle), "onlyProp", true);
                // The lockers' rooms opened (as their doors make them), so they have task buttons.
                var allLockers = R.game.world.AllProps.Where(p => p.Props.name == "Loot_Locker").ToList();
                // Task buttons exist only in available rooms, so the lockers' rooms are opened
                // before the tasks change.
                allLockers.ForEach(l => l.room.IsAvailable = true);
                // The anomaly is set to 7 so that the log action's message can be matched by that
                // number.
                R.game.world.CurrentZone.Anomaly.Value = 7;
                var lines = new List<string>();
                // Log messages are collected only while the choice runs, and the handler is
                // removed right after.
                Logger.OnLogEventDelegate handler = (ref LogEvent e) => lines.Add(e.message);
                Logger.OnLogEvent += handler;
                // The bridge applies the task action to every holder the selector picks, so every
                // locker gains the desk task.
                Choose(new Bridge_StoryEventAction_TaskAction { selector = lockers, action = addDesk }, furnaceOn, new StoryEventLog { type = LogEventType.AnomalySpawn });
                Logger.OnLogEvent -= handler;

                Assert.All(allLockers, l => Assert.Contains(l.Tasks, t => t.task == desk));
                var furnaces = R.game.world.AllProps.OfType<FurnaceEntity>().ToList();
                // Only one of the furnaces (all working at the start) is set.
                Assert.Equal(new[] { "Idle", "Working" }, furnaces.Select(f => f.CurrentState.Name).OrderBy(n => n));
                Assert.Contains(lines, l => l.Contains("anomaly value is 7"));
            });
        }

        [Fact]
        public void StorySoundPlaysOnceOrLoopsAndADisabledDialogEventMeetsNoCondition()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var clip = Resources.Load<AudioClip>("Audio/Creak");
                // The sound config holds one entry with the creak clip, and both actions below use
                // it.
                var creak = new SoundConfig { clips = new List<AudioClipStruct> { new AudioClipStruct { clip = clip } } };
                // Two sound actions run: the first plays once and the second, with loop set, keeps
                // playing.
                Choose(Set(new StoryActionSound(), "sounds", creak), Set(Set(new StoryActionSound(), "sounds", creak), "loop", true));
                Func<AudioSource[]> creaks = () => UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(a => a.clip == clip).ToArray();
                Assert.Equal(2, creaks().Count(a => a.isPlaying));
                // The frame count is the clip's length in fixed time steps plus ten. A 1 s clip
                // with a 0.02 s step gives 50 + 10 = 60 frames.
                Frames((int)(clip.length / Time.fixedDeltaTime) + 10, () => false);
                // By now the one-shot source is gone, so Single finds only the looping one and
                // would throw if both remained.
                Assert.True(creaks().Single().loop);

                // The condition holds while the Inventory dialog is open, and Create binds it to
                // the game's environment.
                var opened = Enum(Enum(new DialogOpenedCondition(), "dialog", "Inventory"), "state", "Open").Create(R.game.env);
                var panel = SceneObj<GamePanel>.SceneInstance;
                // With the Inventory dialog's open event disabled, opening the window must not
                // meet the condition.
                Choose(new EnableDisableDialogOpenEvent { dialog = DialogOpenedCondition.DialogType.Inventory, enable = false });
                panel.InventoryButton.onClick.Invoke();
                Frames(200, () => panel.CurrentWindow != null);
                Assert.False(opened.IsMet);
                // The window is closed again so the next open is a new event.
                panel.inventoryWindow.OnCloseButton();
                Frames(200, () => panel.CurrentWindow == null);

                // Once the event is enabled again, the same open meets the condition.
                Choose(new EnableDisableDialogOpenEvent { dialog = DialogOpenedCondition.DialogType.Inventory, enable = true });
                panel.InventoryButton.onClick.Invoke();
                Frames(200, () => panel.CurrentWindow != null);
                Assert.True(opened.IsMet);
            });
        }

        private static void ForHeroes(ICharacterSelector selector, ICharacterModifyAction action)
        {
            // The selector chooses the characters, and the bridge runs the character action on
            // each of them as one story choice.
            Choose(Set(Set(new Bridge_StoryEventAction_CharacterModifyAction(), "selector", selector), "action", action));
        }

        [Fact]
        public void StoryCharacterActionsBranchOverTheSquadAndRestrictTasksAndItems()
        {
            MainThread.Run(() =>
            {
                var (locker, anna, boris) = StartAtLocker();
                var search = locker.Tasks.Single();
                var ration = Resources.Load<Item>("World/Ration");
                // Only Boris carries a ration and has the chill effect, so the restriction below
                // applies to him alone.
                boris.Entity.Items.AddItems(new ItemInstance(ration, 1));
                var chill = Resources.Load<Effect>("World/Chill");
                boris.Entity.HandleAction(new AddEffect(chill));
                // One complex action bars the search task with the too_cold text and bars eating
                // the ration with the no_appetite message.
                var restrict = new ComplexAction(new ICharacterModifyAction[]
                {
                    Set(Set(new RestrictedTasksAction(), "tasks", new[] { search.task }), "textKey", "too_cold"),
                    Set(new RestrictItemAction(), "items", new[] { Set(new ItemRestrictionInfo { item = ration }, "message", "no_appetite") }),
                });
                // The restriction runs only for a character that has the chill effect.
                var chilledOnly = Set(Set(new IfElseCharacterAction(), "rules", new ITriggerCondition[] { Set(new HasEffectTrigger(), "effect", chill) }), "mainAction", restrict);
                // From the selected hero (Anna) to every hero, herself too; only Boris is chilled.
                var forEach = Set(Set(new ForEachHeroAction(), "selector", new CharacterSelectors.AllCharacters()), "action", chilledOnly);
                // exceptSelf is false so the action also reaches the hero it starts from.
                ForHeroes(new CharacterSelectors.SelectedCharacters(), Set(forEach, "exceptSelf", false));

                Assert.True(search.CanStart(anna.Entity));
                Assert.False(search.CanStart(boris.Entity));
                Assert.Equal(LC.T("too_cold"), search.GetConditionsMessage(boris.Entity));
                // UseItems returns false because the ration is restricted for Boris.
                Assert.False(boris.Entity.Items.UseItems(boris.Entity.Items[ration], boris.Entity));

                // Running the same actions with restrict set to false, on all characters, lifts
                // both bans.
                ForHeroes(new CharacterSelectors.AllCharacters(), new ComplexAction(new ICharacterModifyAction[]
                {
                    Set(Set(Set(new RestrictedTasksAction(), "tasks", new[] { search.task }), "textKey", "too_cold"), "restrict", false),
                    Set(Set(new RestrictItemAction(), "items", new[] { new ItemRestrictionInfo { item = ration } }), "restrict", false),
                }));
                Assert.True(search.CanStart(boris.Entity));
                Assert.True(boris.Entity.Items.UseItems(boris.Entity.Items[ration], boris.Entity));
            });
        }

        [Fact]
        public void StoryEffectActionsSlowAnEffectAndDisableItUntilAllAreEnabled()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var anna = R.game.world.squad.Heroes[0];
                var boris = R.game.world.squad.Heroes[1];
                var chill = Resources.Load<Effect>("World/Chill");
                // The lead is Anna's warmth minus Boris's. With the same effect on both, only a
                // change in the speed of her effect moves it.
                Func<double> lead = () => anna.stats[StatType.Warmth].value - boris.stats[StatType.Warmth].value;
                double before = lead();
                anna.HandleAction(new AddEffect(chill));
                boris.HandleAction(new AddEffect(chill));
                var selected = new CharacterSelectors.SelectedCharacters();

                // Half speed for Anna's chill: one warmth lost in 0.6 s where Boris loses two.
                ForHeroes(selected, Set(Set(new ChangeEffectUpdateSpeedAction(), "forEffect", chill), "modifier", 0.5));
                WorldSessionTests.RunGameSeconds(0.6);
                // The lead grows by exactly one warmth, checked to three decimals.
                Assert.Equal(before + 1, lead(), 3);

                ForHeroes(selected, Set(new DisableEffects(), "effects", new[] { chill }));
                // Disabling removes the effect from Anna's active effects.
                Assert.DoesNotContain(anna.Effects, e => e.effect == chill);
                WorldSessionTests.RunGameSeconds(2);
                // After two more game seconds, it is still on her disabled list as one entry, so
                // it has not come back by itself.
                Assert.Single(anna.DisabledEffects());

                ForHeroes(selected, Set(new EnableAllEffect(), "allEffects", true));
                // Enabling all effects empties the disabled list and puts the chill back.
                Assert.Empty(anna.DisabledEffects());
                Assert.Contains(anna.Effects, e => e.effect == chill);
            });
        }

        [Fact]
        public void CharacterActionsReachTheHoldersOfTheTaskAndOfTheStory()
        {
            MainThread.Run(() =>
            {
                var (locker, anna, _) = StartAtLocker();
                locker.Instance.Locator.StartTask(locker.Tasks.Single(), anna);
                // The character actions below find the holder through Anna's running task, so she
                // must have one first.
                Frames(2000, () => anna.Entity.ActiveTask != null);
                var desk = Resources.Load<Task>("World/SearchDesk");
                var selected = new CharacterSelectors.SelectedCharacters();

                // This bridge adds the desk task to the holder of Anna's task, which is the
                // locker.
                ForHeroes(selected, new Bridge_CharacterModifyAction_TaskAction { action = Enum(Set(new ChangeTasksAction(), "tasks", new[] { desk }), "changeType", "Add") });
                // This action disables the new desk task on the current task holder, and it stays
                // on the locker disabled.
                ForHeroes(selected, new CurrentTaskHolderAction { action = Enum(Set(new ChangeTasksAction(), "tasks", new[] { desk }), "changeType", "Disable") });
                Assert.False(locker.Tasks.Single(t => t.task == desk).enabled);

                // Without onlyProp, every furnace the selector picks is set Idle.
                var idle = Set(Set(new StoryEventSetStateAction(), "selector", new TaskHolderSelector.FurnaceSelector()), "action", Set(new SetStateAction(), "state", "Idle"));
                ForHeroes(selected, new Bridge_CharacterModifyAction_StoryEventAction { action = idle });
                Assert.All(R.game.world.AllProps.OfType<FurnaceEntity>(), f => Assert.Equal("Idle", f.CurrentState.Name));

                // Anna is moved 3 units along x and z away from the locker.
                anna.transform.position += new Vector3(3, 0, 3);
                ForHeroes(selected, new TeleportCharacterToInteractionPoint());
                var point = locker.points[0].transform.position;
                // The teleport puts her on the locker's first interaction point in x and z and
                // keeps her own height.
                Assert.Equal(new Vector3(point.x, anna.transform.position.y, point.z), anna.transform.position);
            });
        }

        [Fact]
        public void CharacterActionsUseARandomItemAndAllowOnlyTheirTasksAtTheirHolders()
        {
            MainThread.Run(() =>
            {
                var (locker, anna, boris) = StartAtLocker();
                var ration = Resources.Load<Item>("World/Ration");
                anna.Entity.Items.AddItems(new ItemInstance(ration, 1));
                var selected = new CharacterSelectors.SelectedCharacters();
                // Anna holds only the ration, so the random item used is the ration, and she
                // starts its use task.
                ForHeroes(selected, new UseRandomItem());
                Frames(200, () => anna.Entity.ActiveTask != null);
                Assert.Same(ration.UseTask, anna.Entity.ActiveTask.task);
                // The use task is cancelled so it does not hold Anna during the next checks.
                anna.Entity.CancelTask();

                var search = locker.Tasks.Single();
                var workbench = R.game.world.AllProps.First(p => p.Props.name == "Utility_Workbench");
                var desk = workbench.Tasks.Single(t => t.task.name == "SearchDesk");
                var atWorkbench = Set(new TaskHolderSelector.CurrentPropSelector(), "props", new List<CommonProps> { workbench.Props });
                var allow = Set(Set(new AllowTasksAction(), "tasks", new[] { desk.task }), "textKey", "hands_full");
                // Only the desk task is allowed, and only at the workbench, the holder the
                // selector picks. Every other task and holder is closed to Anna.
                ForHeroes(selected, Set(Set(allow, "forSelectedTaskHoldersOnly", true), "selector", atWorkbench));
                Assert.True(desk.CanStart(anna.Entity));
                Assert.False(search.CanStart(anna.Entity));
                // A desk task placed on the locker is also refused, because the allowance is tied
                // to the selected holder.
                Assert.False(new TaskInstance(desk.task, locker).CanStart(anna.Entity));
                // Boris was not selected, so he can still start the search.
                Assert.True(search.CanStart(boris.Entity));

                // The same action with allow set to false lifts the limit.
                ForHeroes(selected, Set(allow, "allow", false));
                Assert.True(search.CanStart(anna.Entity));
            });
        }

        [Fact]
        public void CharacterActionsChangeStatsTheAnomalyGrowthAndHideTheHeroByFade()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var anna = R.game.world.squad.Heroes[0];
                var boris = R.game.world.squad.Heroes[1];
                var selected = new CharacterSelectors.SelectedCharacters();
                Func<double> lead = () => anna.stats[StatType.Warmth].value - boris.stats[StatType.Warmth].value;
                double before = lead();
                ICharacterModifyAction colder;
                Assert.True(FullSerializer.fsJsonSerializer.TryDeserialize(@"{ ""$type"": ""Balance.AddStatModifier"", ""statModifier"": { ""$type"": ""Balance.StatModifierContainer"",
                    ""beginStatChanges"": [ { ""modify"": ""Value"", ""value"": -3, ""type"": { ""name"": ""Warmth"" } } ], ""updateStatChanges"": [] } }", out colder).Succeeded);
                ForHeroes(selected, colder);
                Assert.Equal(before - 3, lead(), 3);

                var anomaly = R.game.world.CurrentZone.Anomaly;
                float value = anomaly.Value;
                // The anomaly's growth speed is raised by one unit per second.
                ForHeroes(selected, Set(new ChangeAnomalityGrowSpeed(), "valueDelta", 1f));
                double t0 = R.game.env.TimeSinceStartInSec;
                WorldSessionTests.RunGameSeconds(2);
                // One more a second of the clock.
                Assert.Equal(R.game.env.TimeSinceStartInSec - t0, anomaly.Value - value, 1);

                var hero = (Hero)anna.Instance;
                // With show false and a 0.5 s fade, after 40 frames every model child except the
                // outerwear is inactive.
                ForHeroes(selected, new ShowHideCharacter { show = false, time = 0.5f });
                Frames(40, () => false);
                Assert.All(hero.Model.transform.Cast<Transform>().Where(t => t.GetComponent<OuterwearObject>() == null), t => Assert.False(t.gameObject.activeSelf));
                // Show, with no time given, makes the first child that is not outerwear active at
                // once.
                ForHeroes(selected, new ShowHideCharacter { show = true });
                Assert.True(hero.Model.transform.Cast<Transform>().First(t => t.GetComponent<OuterwearObject>() == null).gameObject.activeSelf);
            });
        }

        [Fact]
        public void CharacterActionsSendTheHeroToAPointFocusTheCameraWidenHisLighterAndGiveHimPhantomTasks()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var anna = (Hero)R.game.world.squad.Heroes[0].Instance;
                var selected = new CharacterSelectors.SelectedCharacters();
                var point = anna.transform.position + new Vector3(1.5f, 0, 0);
                // The hero is sent, after a 0.2 s delay, to a point 1.5 units along x from where
                // she stands.
                ForHeroes(selected, Set(Set(Set(new GoToPoint(), "points", new[] { point }), "delay", 0.2f), "selectedCharacter", true));
                Frames(200, () => Vector3.Distance(anna.transform.position, point) < 0.1f);
                Assert.InRange(Vector3.Distance(anna.transform.position, point), 0f, 0.1f);

                var boris = R.game.world.squad.Heroes[1].Instance;
                // Boris handles this action directly, not through a story choice, and the screen
                // centre lands on him in x and z within 0.1.
                boris.Entity.HandleAction(new FocusCameraOnCharacter());
                var centre = InputController.ScreenCenterWorldPos;
                Assert.InRange(Vector2.Distance(new Vector2(centre.x, centre.z), new Vector2(boris.transform.position.x, boris.transform.position.z)), 0f, 0.1f);

                ForHeroes(selected, Set(new ChangeTaskLighterRadius(), "radius", 7f));
                Assert.Equal(7f, anna.TaskLighterRadius);

                var search = Resources.Load<Task>("World/Search");
                // A phantom task is held by the hero herself, so its holder is her own entity.
                ForHeroes(selected, Set(new PhantomTasksAction(), "phantomTasks", new[] { search }));
                Assert.Same(anna.Entity, anna.Entity.Tasks.Single(t => t.task == search).TaskHolder);
                // With remove set, the phantom task is taken away again.
                ForHeroes(selected, Set(Set(new PhantomTasksAction(), "phantomTasks", new[] { search }), "remove", true));
                Assert.DoesNotContain(anna.Entity.Tasks, t => t.task == search);
            });
        }

        [Fact]
        public void CharacterActionsSwapTheHeroModelAndBackAndLightHisAnomaly()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var hero = (Hero)R.game.world.squad.Heroes[0].Instance;
                var selected = new CharacterSelectors.SelectedCharacters();
                var own = hero.Model;
                ICharacterModifyAction asBoris;
                // The action is parsed from JSON, pointing to the World/Boris description, with
                // empty enter and exit effects.
                Assert.True(FullSerializer.fsJsonSerializer.TryDeserialize(@"{ ""$type"": ""Balance.ChangeModelAction"", ""newDescription"": ""World/Boris"",
                    ""effects"": { ""Enter"": [], ""Exit"": [] }, ""attackEffects"": { ""Enter"": [], ""Exit"": [] } }", out asBoris).Succeeded);
                ForHeroes(selected, asBoris);
                // The hero's own model is hidden and the new one is shown.
                Assert.False(own.activeSelf);
                Assert.True(hero.NewModel.activeSelf);
                // defaultModel true swaps back to the hero's own model.
                ForHeroes(selected, Set(new ChangeModelAction(), "defaultModel", true));
                Assert.True(own.activeSelf);
                Assert.False(hero.NewModel.activeSelf);

                // No anabiosis: the full coma progress, 2 + 6 lights.
                ForHeroes(selected, new ChangeAnomalyLights { baseCount = 2, comaProgressMaxCount = 6, fillCharatersCurrentRoom = true });
                // The lights count is the base 2 plus the full 6, which makes 8 particles at most.
                Assert.Equal(8, hero.ALights.GetComponentInChildren<ParticleSystem>(true).maxParticles);
            });
        }
    }
}
