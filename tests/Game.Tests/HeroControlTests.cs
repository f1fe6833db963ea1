/*
 * Drives the world scene through simulated keys and mouse clicks, then checks hero selection,
 * click-to-move, the camera's quarter turn and the light key. Each test runs on MainThread.Run,
 * starts the world with WorldSessionTests.StartWorld and advances it with Frames and Tap from
 * MenuTests. The Click helper here is also used by other test classes to send a hero somewhere.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    /// <summary>Hero control and the camera as the world scene joins them: InputController's
    /// hotkeys, clicks and light keys, the move controller, the character states.</summary>
    public class HeroControlTests
    {
        /// <summary>
        /// Sets the cursor before pressing, then runs one frame with the button down and one with
        /// it up, so the game reads the press and the release on separate frames. Button 0 is the
        /// left mouse button.
        /// </summary>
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
                // Heroes in squad order. Right after start the first one is the selected character
                // and is idle.
                var heroes = R.game.world.squad.Heroes.Select(h => (Hero)h.Instance).ToList();
                Assert.Equal(heroes[0], InputController.CurrentCharacter);
                Assert.Equal(CharacterState.StateType.Idle, heroes[0].CurrentState);

                Tap(KeyCode.Alpha2);
                Assert.Equal(heroes[1], InputController.CurrentCharacter);
                Frames(5);
                // After Alpha2 chose the second hero, Tab brings the selection back to the first.
                Tap(KeyCode.Tab);
                Assert.Equal(heroes[0], InputController.CurrentCharacter);

                Vector3 start = heroes[0].transform.position;
                // The target is 2 units along world x from the hero. It is projected to screen
                // space so the click lands on it. The hero then gets 150 frames to come within 0.5
                // units.
                Vector3 screen = Camera.main.WorldToScreenPoint(start + new Vector3(2f, 0f, 0f));
                Click(screen);
                Frames(150);
                Assert.True(Vector3.Distance(heroes[0].transform.position, start + new Vector3(2f, 0f, 0f)) < 0.5f,
                    heroes[0].transform.position + " from " + start);
            });
        }
    
        [Fact]
        public void RotationKeyTurnsTheCameraAQuarterAndShiftNBrightensTheLight()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                Frames(10);
                float yaw = Camera.main.transform.eulerAngles.y;
                Tap(KeyCode.E);
                Frames(60);
                Assert.Equal(90f, R.game.world.CameraRotationAngle);
                // Compared modulo 360 to one decimal place: a start yaw of 315 expects 45.
                Assert.Equal((yaw + 90f) % 360f, Camera.main.transform.eulerAngles.y, 1);

                var light = Object.FindObjectOfType<Light>();
                float before = light.intensity;
                // Shift is held while N goes down, and one frame is enough for the intensity to
                // rise. Both keys are released afterwards so they are not left pressed.
                InputState.Press(KeyCode.LeftShift);
                InputState.Press(KeyCode.N);
                EngineHost.Frame();
                Assert.True(light.intensity > before);
                InputState.Release(KeyCode.N);
                InputState.Release(KeyCode.LeftShift);
            });
        }
    }
}
