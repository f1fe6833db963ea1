/*
 * The tests open the team selection through the menu's new game and challenge buttons, then drive
 * it by slot plus/minus clicks, icon buttons and keys. Private fields are read by name through
 * Get. Team reads the static electedCharacters list, which keeps its contents across tests unless
 * cleared and is emptied once the world starts. The first test follows a team through the intro
 * movie into the world. The second checks the rules for duplicates, free slots, the minimum needed
 * to start, and a locked hero. The third opens the third slot by its stat.
 */
using System.Collections.Generic;
using System.Linq;
using Balance;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.ListenerTests;

namespace Game.Tests
{
    /// <summary>The team selection, opened from the main menu's new game.</summary>
    public class TeamSelectionTests
    {
        internal static SceneCharactersSelection OpenSelection()
        {
            ClearSaves();
            PlayerProfile.GamesStarted = 1;
            // electedCharacters is static, so a previous test's team would carry over without this
            // clear.
            SceneCharactersSelection.electedCharacters.Clear();
            BootToMenu();
            Get<ButtonWithBrackets>(Menu, "newGameButton").OnClick();
            Get<ButtonChangeDifficulty>(Menu, "startGameChallengeButton").OnClick();
            // Two frames let the selection scene appear before it is looked up.
            Frames(2);
            return Object.FindObjectOfType<SceneCharactersSelection>();
        }

        internal static List<CharactersSelectionPersonageIcon> Icons(SceneCharactersSelection selection)
        {
            // Icons follow the order of MenuScene.Heroes, as the second test asserts.
            return Get<List<CharactersSelectionPersonageIcon>>(selection, "IconPlaceInstances");
        }

        internal static List<CharacterSelectionSlot> Slots(SceneCharactersSelection selection)
        {
            return Get<List<CharacterSelectionSlot>>(selection, "SlotInstances");
        }

        internal static void ClickIcon(CharactersSelectionPersonageIcon icon)
        {
            // Invoking onClick calls its listeners directly and does not look at the button's
            // interactable flag.
            Get<Button>(icon, "button").onClick.Invoke();
        }

        private static string[] Team()
        {
            // Names come in the order of the elected list, which can differ from the order of the
            // icons.
            return SceneCharactersSelection.electedCharacters.Select(c => c.name).ToArray();
        }

        [Fact]
        public void TwoHeroesElectedStartTheIntroThenTheWorldWithThatTeam()
        {
            MainThread.Run(() =>
            {
                // Registers the world builder, so the "world" scene load after the intro can build
                // it.
                EngineHost.RegisterScene(WorldScene.Name, WorldScene.Build);
                var selection = OpenSelection();
                var requested = RequestedScenes();
                var icons = Icons(selection);
                var slots = Slots(selection);
                var start = Get<CustomButton>(selection, "startButton");
                Assert.Equal("Back", selection.transform.Find("BackButton/Label").GetComponent<Text>().text);

                // The first icon starts selected: the slot's button elects it; clicking a selected icon elects it too.
                selection.PlusMinusClick(slots[0]);
                // A single elected hero leaves Start disabled.
                Assert.False(start.interactable);
                // The first click selects the third icon, and the second click, on an icon already
                // selected, elects Chris.
                ClickIcon(icons[2]);
                ClickIcon(icons[2]);
                Assert.Equal(new[] { "Anna", "Chris" }, Team());
                // The slot holds the same character object as the elected list.
                Assert.Same(slots[1].currentCharacter, SceneCharactersSelection.electedCharacters[1]);
                Assert.True(start.interactable);

                // Seventy frames let the intro movie start; no scene is requested while it plays.
                Click(selection, "StartButton");
                Frames(70);
                var movie = (MovieTexture)Get<Renderer>(selection, "Movie").material.mainTexture;
                Assert.True(movie.isPlaying);
                Assert.Empty(requested);
                // Space stops the movie and starts loading, requesting only the world scene.
                Tap(KeyCode.Space);
                Frames(3);
                Assert.False(movie.isPlaying);
                Assert.True(LoadingScreen.IsLoading);
                Assert.Equal(new[] { "world" }, requested);
                Assert.Equal(new[] { "Anna", "Chris" }, Team());

                // The world is made with that team, each hero with its icon on the drum.
                Assert.True(WorldScene.RunUntilStarted(3000));
                Assert.Equal(new[] { "Anna", "Chris" }, R.game.world.squad.Heroes.Select(h => h.Description.name));
                // The drum shows one icon per hero, in the squad's order.
                Assert.Equal(R.game.world.squad.Heroes.Select(h => h.Instance), SceneObj<GamePanel>.SceneInstance.Drum.Icons.Select(i => (Character)i.CurrentCharacter));
                Assert.Empty(Team());

                // Chris, selected by his key, speaks the story's first line with his portrait.
                Frames(10);
                // The second number key selects the squad's second hero, Chris.
                Tap(KeyCode.Alpha2);
                ShippedStoryTests.PlayUntil(() => Object.FindObjectOfType<DialogTooltipIcon>() != null);
                Assert.Equal("Chris", Object.FindObjectOfType<DialogTooltipIcon>().Description.name);
            });
        }

        [Fact]
        public void NoHeroTwiceNoMoreThanTheFreeSlotsAMinimumToStartAndLockedHeroes()
        {
            MainThread.Run(() =>
            {
                var selection = OpenSelection();
                var icons = Icons(selection);
                var slots = Slots(selection);
                var start = Get<CustomButton>(selection, "startButton");
                // There are three slots, the third carrying an active padlock.
                Assert.Equal(MenuScene.Heroes, icons.Select(i => i.currentCharacter.name));
                Assert.Equal(3, slots.Count);
                Assert.True(Get<Image>(slots[2], "padlock").gameObject.activeSelf);

                // The same hero twice is refused; one hero is too few to start, even by Return.
                selection.PlusMinusClick(slots[0]);
                selection.PlusMinusClick(slots[1]);
                Assert.Equal(new[] { "Anna" }, Team());
                // The second slot stays empty after the refused duplicate.
                Assert.Null(slots[1].currentCharacter);
                Tap(KeyCode.Return);
                // Return does not start a game with one hero either.
                Assert.False(Get<bool>(selection, "startGameClicked"));

                // Two free slots: a third hero is refused; taking one out disables Start again.
                ClickIcon(icons[1]);
                ClickIcon(icons[1]);
                ClickIcon(icons[2]);
                ClickIcon(icons[2]);
                Assert.Equal(new[] { "Anna", "Boris" }, Team());
                Assert.True(start.interactable);
                // Minus on the first slot removes Anna, leaving Boris alone and Start disabled.
                selection.PlusMinusClick(slots[0]);
                Assert.Equal(new[] { "Boris" }, Team());
                Assert.False(start.interactable);
                // The third icon is still selected from the refused clicks, so one click elects
                // Chris into the emptied first slot, ahead of Boris.
                ClickIcon(icons[2]);
                Assert.Equal(new[] { "Chris", "Boris" }, Team());

                // The last hero is locked until the achievement is earned through the SDK.
                Frames(1);
                Assert.False(icons[3].IsAvailable);
                Assert.False(Get<Button>(icons[3], "button").interactable);
                // Setting games_won to 3 through the SDK unlocks the fourth hero after a frame.
                SDK.Instance.SetStat(new PlayerStatTag { name = "games_won" }, 3);
                Frames(1);
                Assert.True(icons[3].IsAvailable);
                Assert.True(Get<Button>(icons[3], "button").interactable);

                // Back to the menu and in again: the team is emptied.
                Tap(KeyCode.Escape);
                Assert.True(Menu.gameObject.activeSelf);
                Get<ButtonWithBrackets>(Menu, "newGameButton").OnClick();
                Get<ButtonChangeDifficulty>(Menu, "startGameChallengeButton").OnClick();
                Assert.Empty(Team());
                Assert.All(slots, s => Assert.Null(s.currentCharacter));
            });
        }

        [Fact]
        public void TheThirdSlotOpensWithItsAchievement()
        {
            MainThread.Run(() =>
            {
                // Removes any stored unlock, so the open third slot comes from the stat set below.
                PlayerPrefs.DeleteKey("Unlock3rdPersonage");
                ClearSaves();
                BootToMenu();
                SDK.Instance.SetStat(new PlayerStatTag { name = "games_won" }, 3);
                Get<ButtonWithBrackets>(Menu, "newGameButton").OnClick();
                Get<ButtonChangeDifficulty>(Menu, "startGameChallengeButton").OnClick();
                Frames(2);
                var slots = Slots(Object.FindObjectOfType<SceneCharactersSelection>());
                Assert.False(Get<Image>(slots[2], "padlock").gameObject.activeSelf);
                // The game settings then count three unlocked characters.
                Assert.Equal(3, B.gameSettings.unlockedCharactersCount);
            });
        }
    }
}
