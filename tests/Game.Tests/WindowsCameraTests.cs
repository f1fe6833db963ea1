/*
 * The tests start a world or the menu and check cut scenes, modal windows, the selection bio and
 * camera effects, stepping frames and reading UI parts by child path. Say builds one conversation
 * line, setting its private message key through Members.Set. Play wraps a coroutine so a flag
 * records its end. Tests that change shared state undo it in finally: Boris's stat values, and the
 * world after a zone change.
 */
using System.Collections;
using System.Linq;
using Balance;
using Balance.TutorialActions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.HeroControlTests;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    /// <summary>The cut scenes, the lore and bio windows and the camera scripts as the world joins them.</summary>
    public class WindowsCameraTests
    {
        private static Speech Say(string hero, bool left, string key)
        {
            // Loads the CutScene asset named after the hero; Members.Set returns the Speech with
            // its message key set.
            return Members.Set(new Speech { hero = Resources.Load<CutSceneHero>("World/CutScene" + hero), leftSide = left }, "messageKey", key);
        }

        /// <summary>
        /// Forwards each yielded value so Unity waits as the inner coroutine asks; done runs only
        /// after that coroutine has run to its end.
        /// </summary>
        private static IEnumerator Play(IEnumerator action, System.Action done)
        {
            while (action.MoveNext())
                yield return action.Current;
            done();
        }

        [Fact]
        public void AConversationLightsTheSpeakerDimsTheOtherSideAndTheDarkBackAdvancesItToTheEnd()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var player = new GameObject("Players").AddComponent<ConversationPlayer>();
                var done = false;
                player.StartCoroutine(Play(player.PlayAction(new Conversation { conversation = new[] {
                    Say("Anna", true, "cold_here"), Say("Boris", false, "Chill_caption"), Say("Anna", true, "Paranoia_caption") } }), () => done = true));
                // One frame lets the coroutine open the cut scene on the first line.
                Frames(1);

                var scene = player.GetComponentInChildren<CutSceneControl>();
                var left = scene.transform.Find("Left");
                var right = scene.transform.Find("Right");
                var anna = left.GetComponentInChildren<CutSceneHeroView>();
                var boris = right.GetComponentInChildren<CutSceneHeroView>();
                Assert.Equal(LC.T("cold_here"), scene.transform.Find("Text").GetComponent<Text>().text);
                Assert.Equal(LC.T("Anna_caption"), scene.transform.Find("HeroName").GetComponent<Text>().text);
                Assert.Equal(Color.white, anna.GetComponent<Image>().color);
                // The speaker is white and the other side half grey; Boris, on the right, is
                // mirrored by a negative x scale.
                Assert.Equal(new Color(0.5f, 0.5f, 0.5f), boris.GetComponent<Image>().color);
                Assert.True(boris.transform.localScale.x < 0f);

                var back = scene.GetComponentInChildren<BackgroundDark>().GetComponent<Button>();
                // Each click on the dark background moves on by one line.
                back.onClick.Invoke();
                Assert.Equal(LC.T("Chill_caption"), scene.transform.Find("Text").GetComponent<Text>().text);
                Assert.Equal(Color.white, boris.GetComponent<Image>().color);
                Assert.Equal(new Color(0.5f, 0.5f, 0.5f), anna.GetComponent<Image>().color);
                back.onClick.Invoke();
                // On the third line Anna speaks again. The left side, counting inactive views too,
                // still holds her one view.
                Assert.Equal(new[] { anna }, left.GetComponentsInChildren<CutSceneHeroView>(true));
                Assert.Equal(Color.white, anna.GetComponent<Image>().color);
                // The conversation is not done until the last line is clicked through.
                Assert.False(done);

                back.onClick.Invoke();
                // Two frames let the coroutine end and the cut scene be destroyed.
                Frames(2);
                Assert.True(done);
                Assert.Null(Object.FindObjectOfType<CutSceneControl>());
            });
        }

        [Fact]
        public void TheRecipePosterSpellsTheZonesRecipeAndEscapeClosesItResumingTheGame()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var action = Members.Set(new ShowInGamePanel(), "prefab", new AssetRef<ControlModal> { assetRef = Resources.Load<RecipePoster>("Prefabs/RecipePoster") });
                // ToList runs the sequence Handle returns, which opens the poster.
                action.Handle(R.game.world.squad.Heroes[0]).ToList();
                var poster = Assert.IsType<RecipePoster>(ControlModal.CurrentModalControl);
                Assert.Same(poster, SceneObj<GamePanel>.SceneInstance.CurrentWindow);
                // The poster stops the scheduler while it is open.
                Assert.True(R.game.scheduler.IsStopped());
                // Each character of the current zone's password is turned into the "powder_" text
                // key and passed as an argument of recipe_text.
                var recipe = Resources.FindObjectsOfTypeAll<PropsInterfaceUI>().Single(r => r.CurrentZone == R.game.world.CurrentZone).Password;
                Assert.Equal("Recipe", poster.transform.Find("Label").GetComponent<Text>().text);
                Assert.Equal(LC.T("recipe_text", recipe.Select(c => (object)LC.T("powder_" + c)).ToArray()), poster.transform.Find("Description").GetComponent<Text>().text);

                Tap(KeyCode.Escape);
                Frames(1);
                // A destroyed Unity object compares as false.
                Assert.False(poster);
                Assert.Null(SceneObj<GamePanel>.SceneInstance.CurrentWindow);
                Assert.False(LoreWindowUI.justClicked);
                Assert.False(R.game.scheduler.IsStopped());
            });
        }

        /// <summary>The team selection's bio: a hero's icon fills it; each rating lights as many of its pins as the value is high.</summary>
        [Fact]
        public void AHerosIconFillsTheStartBioAndEachRatingLightsItsPins()
        {
            MainThread.Run(() =>
            {
                MenuTests.ClearSaves();
                PlayerProfile.GamesStarted = 1;
                SceneCharactersSelection.electedCharacters.Clear();
                MenuTests.BootToMenu();
                MenuTests.Get<ButtonWithBrackets>(MenuTests.Menu, "newGameButton").OnClick();
                MenuTests.Get<ButtonChangeDifficulty>(MenuTests.Menu, "startGameChallengeButton").OnClick();
                Frames(2);
                var selection = Object.FindObjectOfType<SceneCharactersSelection>();
                var boris = MenuTests.Get<System.Collections.Generic.List<CharactersSelectionPersonageIcon>>(selection, "IconPlaceInstances")[1];
                try
                {
                    // These values belong to Boris's character shared by other tests, so finally
                    // puts both back to Medium.
                    boris.currentCharacter.RunSpeedValue = CharacterStatValue.High;
                    boris.currentCharacter.CoolingRateValue = CharacterStatValue.Low;
                    MenuTests.Get<Button>(boris, "button").onClick.Invoke();
                    Frames(1);

                    var bio = Object.FindObjectOfType<BioStartWindowUI>();
                    Assert.Equal("Boris_caption", MenuTests.Get<TranslateText>(bio, "bioCaption").LocalizationKey);
                    // A pin counts as lit when its On child is active and its Off child is not.
                    bool[] Pins(string perk) => MenuTests.Get<CharacterPerkBioUI>(bio, perk).GetComponentsInChildren<PerkPinUI>()
                        .Select(p => p.transform.Find("On").gameObject.activeSelf && !p.transform.Find("Off").gameObject.activeSelf).ToArray();
                    // Run speed High lights all three pins, the walk rating (not changed here)
                    // lights two, and cooling rate Low lights one pin of coldPerk.
                    Assert.Equal(new[] { true, true, true }, Pins("runPerk"));
                    Assert.Equal(new[] { true, true, false }, Pins("walkPerk"));
                    Assert.Equal(new[] { true, false, false }, Pins("coldPerk"));
                }
                finally
                {
                    boris.currentCharacter.RunSpeedValue = boris.currentCharacter.CoolingRateValue = CharacterStatValue.Medium;
                }
            });
        }

        [Fact]
        public void TheMouseWheelZoomsTheMainCameraWithinItsBounds()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var camera = UniqueCamera.Instance;
                Assert.Same(Camera.main.GetComponent<UniqueCamera>(), camera);
                // The unzoomed size; the asserts below compare against it.
                float full = camera.widthMultiplayer * camera.defaultOrthographicSize;

                // Each scroll is set back to 0 after one frame, so it acts on a single frame. A
                // scroll of 0.25 takes a quarter of full off the size.
                InputState.SetAxis("Mouse ScrollWheel", 0.25f);
                Frames(1);
                InputState.SetAxis("Mouse ScrollWheel", 0f);
                Frames(1);
                Assert.Equal(0.75f * full, Camera.main.orthographicSize, 4);

                // A scroll of -1 would add a whole full to 0.75, but the size stops at full.
                InputState.SetAxis("Mouse ScrollWheel", -1f);
                Frames(1);
                InputState.SetAxis("Mouse ScrollWheel", 0f);
                Frames(1);
                Assert.Equal(full, Camera.main.orthographicSize, 4);

                // A scroll of +1 would bring the size to zero, but it stops at half of full.
                InputState.SetAxis("Mouse ScrollWheel", 1f);
                Frames(1);
                InputState.SetAxis("Mouse ScrollWheel", 0f);
                Frames(1);
                Assert.Equal(0.5f * full, Camera.main.orthographicSize, 4);
            });
        }

        /// <summary>The screen frosts as the selected hero's room is cold, reaching it over the frost time.</summary>
        [Fact]
        public void TheCameraFrostFollowsTheColdOfTheSelectedHerosRoom()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var hero = CharacterMoveController.SceneInstance.CurrentCharacter;
                var frost = Camera.main.GetComponent<BlackfireStudio.Frost>();
                var frozen = B.gameSettings.visual.Frozen;
                var room = hero.Entity.CurrentRoom;
                // The target comes from the room's temperature, or from FrozenMinTemperature when
                // the hero is in no room.
                float target = frozen.TransparanseByTemperature(room != null ? room.Temperature : frozen.FrozenMinTemperature);
                Frames(1);
                // One frame in, the hero's value is still above the target it moves toward.
                Assert.True(hero.cameraFrostValue > target);
                // The camera reads the hero's value before the hero moves it on this frame.
                Assert.InRange(frost.coverage - frozen.CameraFrozenMax * hero.cameraFrostValue, 0f, 0.011f);

                // 150 frames let the value settle on the target, and the camera's coverage on the
                // maximum times the target.
                Frames(150);
                Assert.Equal(target, hero.cameraFrostValue, 3);
                Assert.Equal(frozen.CameraFrozenMax * target, frost.coverage, 3);
                // The anomaly warning image shows the hero's warning value as its alpha.
                Assert.Equal(hero.visualAnomalyWarningValue, SceneObj<GamePanel>.SceneInstance.AnomalyWarningImage.color.a);
            });
        }

        /// <summary>The camera grades each zone with its own colour lookup; a zone without one gets the identity.</summary>
        [Fact]
        public void TheCameraTakesTheColourLookupOfTheZoneTheSquadEnters()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                try
                {
                    var lut = Camera.main.GetComponent<UnityStandardAssets.ImageEffects.ColorCorrectionLookup>();
                    // The first zone has no lookup texture, which leaves the field empty.
                    Assert.Equal("", lut.basedOnTempTex);
                    DevConsoleUI.NextZone();
                    // Steps up to 300 frames until the squad leaves the first zone; one more frame
                    // lets the camera take the new zone's lookup.
                    for (int frame = 0; frame < 300 && R.game.world.CurrentZone == R.game.world.ZoneEntities[0]; frame++)
                        EngineHost.Frame();
                    Frames(1);
                    Assert.Equal("ColdLUT", lut.basedOnTempTex);
                }
                finally
                {
                    // Clears the world in finally, so the moved world does not carry into the next
                    // test.
                    GameSessionControllersAggregator.ClearWorld();
                }
            });
        }

        /// <summary>The story's roof action opens (or closes) the chosen room only, with its props.</summary>
        [Fact]
        public void ShowHideRoofTogglesTheChosenRoomAndItsPropsOnly()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var rooms = R.game.world.CurrentZone.Buildings[0].Rooms;
                // Takes the first room of building 0 that has at least one prop instance.
                var room = rooms.First(r => r.Props.Any(p => p.Instance != null));
                // Records the other rooms' availability to check that it does not change.
                var others = R.game.world.AllRooms.Where(r => r != room).Select(r => r.IsAvailable).ToList();
                // The expected state is the opposite of the room's current one, passed as the
                // action's hide value.
                bool open = !room.IsAvailable;
                var selector = new RoomInCurrentZoneByIndexInBuilding { buildingIndex = 0, roomIndex = rooms.IndexOf(room) };
                // The selector picks the room by its index in building 0; Apply runs the action on
                // the game environment.
                Members.Set(Members.Set(new ShowHideRoof(), "rooms", selector), "hide", open).Apply(R.game.env);

                Assert.Equal(open, room.IsAvailable);
                Assert.All(room.Props.Where(p => p.Instance != null), p => Assert.Equal(open, p.Instance.IsAvailable));
                // No other room's availability changes.
                Assert.Equal(others, R.game.world.AllRooms.Where(r => r != room).Select(r => r.IsAvailable));
            });
        }
    }
}
