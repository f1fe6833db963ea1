using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Hero control and the camera as the world scene joins them: InputController's
    /// hotkeys, clicks and light keys, the move controller, the character states.</summary>
    public class HeroControlTests
    {
        internal static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                EngineHost.Frame();
        }

        internal static void Tap(KeyCode key)
        {
            InputState.Press(key);
            EngineHost.Frame();
            InputState.Release(key);
            EngineHost.Frame();
        }

        internal static void Click(Vector3 screen, int button = 0)
        {
            InputState.SetMousePosition(screen);
            InputState.PressMouseButton(button);
            EngineHost.Frame();
            InputState.ReleaseMouseButton(button);
            EngineHost.Frame();
        }

        [Fact]
        public void HotkeysSelectHeroesAndAClickSendsTheSelectedOne()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                Frames(10);
                var heroes = R.game.world.squad.Heroes.Select(h => (Hero)h.Instance).ToList();
                Assert.Equal(heroes[0], InputController.CurrentCharacter);
                Assert.Equal(CharacterState.StateType.Idle, heroes[0].CurrentState);

                Tap(KeyCode.Alpha2);
                Assert.Equal(heroes[1], InputController.CurrentCharacter);
                Frames(5);
                Tap(KeyCode.Tab);
                Assert.Equal(heroes[0], InputController.CurrentCharacter);

                Vector3 start = heroes[0].transform.position;
                Vector3 screen = Camera.main.WorldToScreenPoint(start + new Vector3(2f, 0f, 0f));
                Click(screen);
                Frames(150);
                Assert.True(Vector3.Distance(heroes[0].transform.position, start + new Vector3(2f, 0f, 0f)) < 0.5f,
                    heroes[0].transform.position + " from " + start);
            });
        }
    }
}
