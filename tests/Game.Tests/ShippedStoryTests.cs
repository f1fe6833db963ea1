/*
 * Plays the shipped story through real scenes on the main thread and checks what a player meets: a
 * dialog bubble, a two-plate choice that stops the scheduler and holds back HUD keys, the lore
 * window and a recipe poster matching the zone's mixer; then the ghost, the sacrifice that carries
 * the squad into the next zone, the final zone's ending, credits and the menu's unlock banner with
 * the win counted; and the menu's and world's sounds and music. RunUntil steps frames until a
 * condition holds or a cap is hit. PlayUntil does the same while answering choice windows and
 * closing lore windows, so long runs do not stall on modals. Tests that change global state
 * restore it in finally.
 */
using System;
using System.Linq;
using Balance;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.StoryEventTests;

namespace Game.Tests
{
    /// <summary>The shipped story as a game goes: its windows, the final zone and an ending, its
    /// music; and the shipped sounds and the won games the achievement counts.</summary>
    public class ShippedStoryTests
    {
        /// <summary>
        /// The stat is matched by this name; the ending test sets it to 2 and expects 3 once the
        /// final zone is reached.
        /// </summary>
        private static readonly PlayerStatTag gamesWon = new PlayerStatTag { name = "games_won" };

        /// <summary>
        /// done is checked before each frame, so a condition already true runs no frame; reaching
        /// the cap does not fail, callers assert afterwards.
        /// </summary>
        private static void RunUntil(Func<bool> done, int maxFrames = 3000)
        {
            for (int frame = 0; frame < maxFrames && !done(); frame++)
                EngineHost.Frame();
        }

        [Fact]
        public void TheStoryShowsABubbleThenTheNotesChoicesThenTheLoreThenTheRecipePoster()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var panel = SceneObj<GamePanel>.SceneInstance;
                RunGameHours(0.5);
                Assert.Equal(LC.T("cold_here"), panel.GetComponentInChildren<DialogTooltipIcon>().Message);

                RunUntil(() => ControlModal.CurrentModalControl is QuestChoiseWindow);
                // Casting TotalHours truncates, so any time from 27.0 up to just under 28 hours
                // passes.
                Assert.Equal(27, (int)R.game.env.InGameTime.TotalHours);
                var window = Assert.IsType<QuestChoiseWindow>(ControlModal.CurrentModalControl);
                // The choice stops the scheduler; it runs again only after the lore window that
                // the choice opens is closed.
                Assert.True(R.game.scheduler.IsStopped());
                var plates = window.GetComponentsInChildren<QuestChoisePlate>();
                Assert.Equal(2, plates.Length);
                // The HUD's keys wait for the choice: M opens no map over it, and does once it is made.
                Tap(KeyCode.M);
                Frames(5);
                Assert.False(panel.mapWindow.gameObject.activeSelf);
                // Picking the first plate opens the lore window rather than returning straight to
                // the world.
                ListenerTests.Click(plates[0].gameObject);
                Assert.IsType<LoreWindowUI>(panel.CurrentWindow);
                Tap(KeyCode.Escape);
                Assert.Null(panel.CurrentWindow);
                Assert.False(R.game.scheduler.IsStopped());
                Tap(KeyCode.M);
                Frames(5);
                Assert.True(panel.mapWindow.gameObject.activeSelf);
                Tap(KeyCode.M);

                RunGameHours(0.5);
                var poster = Assert.IsType<RecipePoster>(panel.CurrentWindow);
                // It tells the mixer's recipe, its powders in order.
                var mixer = Resources.FindObjectsOfTypeAll<RecipeUI>().Single(ui => ui.CurrentZone == R.game.world.CurrentZone);
                // Each powder in the mixer's password is localised as "powder_" plus its name and
                // fills the recipe_text placeholders in order, so a two-powder password fills {0}
                // and {1}.
                Assert.Contains(poster.GetComponentsInChildren<Text>(true), t => t.text == string.Format(LC.T("recipe_text"), mixer.Password.Select(p => LC.T("powder_" + p)).ToArray()));
            });
        }

        /// <summary>Runs frames as a player would play on: a choice window gets its last choice, a
        /// lore window or poster is closed by Escape.</summary>
        internal static void PlayUntil(Func<bool> done, int maxFrames = 5000)
        {
            TaskItemTests.Unthrown(() =>
            {
                // Reaching the 5000-frame cap ends the loop without failing; callers assert
                // afterwards.
                for (int frame = 0; frame < maxFrames && !done(); frame++)
                {
                    var choice = ControlModal.CurrentModalControl as QuestChoiseWindow;
                    // The last plate is always taken, so every run follows the same branch of each
                    // choice.
                    if (choice != null)
                        ListenerTests.Click(choice.GetComponentsInChildren<QuestChoisePlate>().Last().gameObject);
                    else if (SceneObj<GamePanel>.SceneInstance.CurrentWindow is LoreWindowUI)
                        Tap(KeyCode.Escape);
                    // The frame runs after the window is handled, so a choice clicked or a window
                    // closed is settled before done is checked again.
                    EngineHost.Frame();
                }
            });
        }

        /// <summary>Anna, selected, does the holder's task of that name.</summary>
        private static void DoTask(ITaskHolder holder, string task)
        {
            // Anna is set as the current character before StartTask, as a player would select her,
            // and the task is given to her.
            var anna = (Hero)R.game.world.squad.Heroes[0].Instance;
            SceneObj<CharacterMoveController>.SceneInstance.CurrentCharacter = anna;
            holder.Locator.StartTask(holder.Tasks.Single(t => t.task.name == task), anna);
        }

        [Fact]
        public void TheGhostAppearsThenTheSacrificeMovesTheSquadOnWhereTheFinalZoneAwaitsAndItsEndingCountsTheThirdWin()
        {
            MainThread.Run(() =>
            {
                EngineHost.RegisterScene(MenuScene.Name, MenuScene.Build);
                // The pref and the profile flag are both cleared so the unlock banner starts
                // hidden and its showing at the end comes from this win.
                PlayerPrefs.DeleteKey("Unlock3rdPersonage");
                PlayerProfile.ShownUnlock3rdPersonage = false;
                WorldSessionTests.StartWorld();
                try
                {
                    // As in a game begun from the main menu, the final zone takes the squad from the save.
                    typeof(MainMenuScene).GetProperty("FromMainMenuScene").SetValue(null, true);
                    // Two games won before this one.
                    SDK.Instance.SetStat(gamesWon, 2);
                    var boris = R.game.world.squad.Heroes[1];

                    // PlayUntil stops once any squad character's instance is an NPC; the next
                    // frame lets it settle before its room is read.
                    PlayUntil(() => R.game.world.squad.Characters.Any(c => c.Instance is NPC));
                    Frames(1);
                    var ghost = R.game.world.squad.Characters.Single(c => c.Instance is NPC);
                    Assert.Equal("Bunkroom", ghost.CurrentRoom.Tag.name);
                    var first = R.game.world.CurrentZone;
                    // Hovered, Boris shows his task; Anna, selected, clicks it.
                    SceneObj<CharacterMoveController>.SceneInstance.CurrentCharacter = (Hero)R.game.world.squad.Heroes[0].Instance;
                    // Looked up again on each call: Boris's active Sacrifice button, or null while
                    // none is showing.
                    Func<TaskLocatorButton> sacrifice = () => boris.Instance.Locator.TaskButtons.SingleOrDefault(b => b.CurrentTask.task.name == "Sacrifice" && b.isActiveAndEnabled);
                    PlayUntil(() =>
                    {
                        // Every check puts the mouse over the centre of Boris's collider in screen
                        // space, so he stays hovered while frames run.
                        InputState.SetMousePosition(Camera.main.WorldToScreenPoint(boris.Instance.GetComponent<Collider>().bounds.center));
                        return sacrifice() != null;
                    });
                    ListenerTests.Click(Get<Button>(sacrifice(), "button").gameObject);
                    PlayUntil(() => UnityEngine.Object.FindObjectOfType<Altar>() != null);
                    Assert.NotNull(UnityEngine.Object.FindObjectOfType<Altar>());
                    // Waits until the zone has changed and the transition flag has cleared, so the
                    // new zone is current and no longer moving.
                    PlayUntil(() => R.game.world.CurrentZone != first && !SceneObj<GamePanel>.SceneInstance.NextZoneTransition);
                    Assert.True(boris.Instance.IsDead);
                    Assert.Same(R.game.world.ZoneEntities[1], R.game.world.CurrentZone);
                    Assert.True(WorldScene.RunUntilStarted(3000));

                    PlayUntil(() => R.game.world.CurrentZone.AllProps.Any(p => p.Tasks.Any(t => t.task.name == "ToFinalZone")));
                    var workbench = R.game.world.CurrentZone.AllProps.Single(p => p.Tasks.Any(t => t.task.name == "ToFinalZone"));
                    // The ghost's countdown runs out too, and the game log names it.
                    Func<bool> ghostFallen = () => SceneObj<GamePanel>.SceneInstance.GetComponentInChildren<ScrolledGameLog>(true).GetComponentsInChildren<Text>(true).Any(t => t.text == "Ghost has fallen");
                    PlayUntil(ghostFallen);
                    Assert.True(ghostFallen());
                    // Its room reached, as a door makes it.
                    workbench.room.IsAvailable = true;
                    // The old game is kept so the switch into the final zone shows as R.game
                    // becoming another object.
                    var old = R.game;
                    DoTask(workbench, "ToFinalZone");
                    PlayUntil(() => !ReferenceEquals(R.game, old));
                    // The loading screen is clicked away; the ending's choices come at once.
                    for (int frame = 0; frame < 3000 && !(ControlModal.CurrentModalControl is QuestChoiseWindow); frame++)
                        if (frame % 50 == 49)
                            Tap(KeyCode.Space);
                        else
                            EngineHost.Frame();
                    Assert.True(R.game.world.isCurrentZoneFinal);
                    var window = Assert.IsType<QuestChoiseWindow>(ControlModal.CurrentModalControl);
                    // The count has already gone from 2 to 3 when the final zone's ending appears,
                    // before any plate is clicked.
                    Assert.Equal(3, SDK.Instance.GetStat(gamesWon));
                    var plates = window.GetComponentsInChildren<QuestChoisePlate>();
                    Assert.Equal(3, plates.Length);
                    ListenerTests.Click(plates[0].gameObject);
                    // Credits are given up to 300 frames to appear, and then the menu is given up
                    // to 300 frames to become active.
                    RunUntil(() => UnityEngine.Object.FindObjectOfType<CreditsUI>() != null, 300);
                    Assert.NotNull(UnityEngine.Object.FindObjectOfType<CreditsUI>());
                    RunUntil(() => SceneManager.GetActiveScene().name == MenuScene.Name, 300);
                    Assert.Equal(MenuScene.Name, SceneManager.GetActiveScene().name);
                    Frames(2);
                    Assert.True(Find("MainMenu/Menu/Unlocked3rdPersonage").activeSelf);
                }
                finally
                {
                    // Both are reset in finally, so a failed assertion does not carry them into
                    // later tests.
                    B.gameSettings.cheats.softGodMode = false;
                    GameSessionControllersAggregator.ClearWorld();
                }
            });
        }

        private static bool Plays(string clip)
        {
            // A source counts only if it has a clip of that name and is playing at this moment.
            return UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(s => s.clip != null && s.clip.name == clip && s.isPlaying);
        }

        [Fact]
        public void TheMenuPlaysTheIdleMusicAndAButtonsClickAHerosKeyItsSelectSoundAndAHurtHeroTurnsTheMusicToAction()
        {
            MainThread.Run(() =>
            {
                ClearSaves();
                // With no saves and no games started, New Game asks about the tutorial, which the
                // message box check below relies on.
                PlayerProfile.GamesStarted = 0;
                BootToMenu();
                var music = SingletonComponent<MusicManager>.Instance;
                var channels = music.GetComponents<AudioSource>();
                Assert.Equal("IdleMusic", music.IdleClip.name);
                Assert.True(channels[0].isPlaying);
                // The pointer moves the selection to a button: its select sound plays as a one-shot.
                int playing = UnityEngine.Object.FindObjectsOfType<AudioSource>().Count(s => s.isPlaying);
                ListenerTests.Point(Get<ButtonWithBrackets>(Menu, "tutorialButton").gameObject, true);
                Assert.Equal(playing + 1, UnityEngine.Object.FindObjectsOfType<AudioSource>().Count(s => s.isPlaying));
                // The tutorial offer: Escape answers No as its button does.
                Get<ButtonWithBrackets>(Menu, "newGameButton").OnClick();
                Assert.NotNull(MessageBox(out string _));
                Tap(KeyCode.Escape);
                Assert.True(Plays("Click"));

                WorldSessionTests.StartWorld();
                Frames(10);
                // Key 2 selects a hero, and its select sound plays.
                Tap(KeyCode.Alpha2);
                Assert.True(Plays("Select"));
                // The story's music: idle while the squad is well, action once a hero is hurt.
                Frames(60);
                channels = SingletonComponent<MusicManager>.Instance.GetComponents<AudioSource>();
                // Channel 0 carries the idle music and channel 1 the action music; after 60 frames
                // the idle channel is the louder one while the squad is well.
                Assert.True(channels[0].volume > channels[1].volume);
                // Health set to 10 marks the first hero as hurt; 60 more frames let the volumes
                // cross so the action channel becomes louder.
                R.game.world.squad.Heroes[0].stats[StatType.Health].value = 10;
                Frames(60);
                Assert.True(channels[1].volume > channels[0].volume);
            });
        }
    }
}
