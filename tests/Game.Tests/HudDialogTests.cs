/*
 * Checks the HUD in the running world. The pause key stops the scheduler, shows its label and
 * greys the camera. The log key opens the scrolled log, and GamePanelLog.Print sends one line to
 * the log, the global tooltip and the fading log. A story line shows as an icon and as a bubble
 * over the speaker, and it is written to the log. The story's mute and mixer snapshot are restored
 * after a pause, and PlayMusic raises the second music channel for a hurt hero. Private state is
 * read through Get and set by reflection.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.HeroControlTests;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    /// <summary>The HUD, the game log and the dialogs as the world scene joins them.</summary>
    public class HudDialogTests
    {
        [Fact]
        public void PauseKeyStopsTheClockAndLogKeyOpensTheLogThatPrintFills()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                Frames(10);
                var panel = SceneObj<GamePanel>.SceneInstance;

                // Space toggles the pause: the first tap stops the scheduler, shows the pause
                // label and enables the Grayscale effect on the camera. The second tap undoes it.
                Tap(KeyCode.Space);
                Assert.True(GamePanel.ActivePause);
                Assert.True(R.game.scheduler.IsStopped());
                Assert.True(panel.activePauseLabel.activeSelf);
                Assert.True(Camera.main.GetComponent<UnityStandardAssets.ImageEffects.Grayscale>().enabled);
                Tap(KeyCode.Space);
                Assert.False(GamePanel.ActivePause);
                Assert.False(R.game.scheduler.IsStopped());

                // Passing true also finds the log while it is inactive. It stays inactive until L
                // is pressed.
                var log = panel.GetComponentInChildren<ScrolledGameLog>(true);
                Assert.False(log.gameObject.activeSelf);
                Tap(KeyCode.L);
                Assert.True(log.gameObject.activeSelf);

                // One frame lets the UI build the new line before the three places are searched
                // for it.
                GamePanelLog.Print("The locker is empty", true);
                Frames(1);
                Assert.Contains(log.GetComponentsInChildren<Button>(), b => b.GetComponent<Text>().text == "The locker is empty");
                Assert.Equal("The locker is empty", Object.FindObjectOfType<GlobalTextTooltip>().GetComponentInChildren<Text>().text);
                Assert.Contains(panel.GetComponentInChildren<FadeGameLog>().GetComponentsInChildren<Text>(), t => t.text == "The locker is empty");
                // While the player drags the log, new lines don't scroll it down.
                var trigger = log.GetComponentInChildren<ScrollRect>().GetComponent<EventTrigger>();
                // The drag events are given straight to the scroll view's EventTrigger with a bare
                // event. The private isPlayerScroll flag is read by reflection and is true only
                // between the begin-drag and end-drag events.
                var drag = new PointerEventData(EventSystem.current);
                trigger.OnBeginDrag(drag);
                Assert.True(Get<bool>(log, "isPlayerScroll"));
                trigger.OnEndDrag(drag);
                Assert.False(Get<bool>(log, "isPlayerScroll"));
                // Just after start, the game clock text begins with day 1 and an hour starting
                // with 0.
                Assert.StartsWith("1d 0", panel.GetComponentInChildren<GameTimeUI>().GetComponentInParent<GamePanel>().transform.Find("GameTimeText").GetComponent<Text>().text);
            });
        }
    
        [Fact]
        public void TheStorysDialogPutsTheLineInABubbleOverTheHeroAndInTheLog()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var anna = R.game.world.squad.Heroes.First();
                // 0.45 game hours lets the story reach its first line. The 20 frames let the icon
                // and the bubble appear.
                StoryEventTests.RunGameHours(0.45);
                Frames(20);

                var panel = SceneObj<GamePanel>.SceneInstance;
                var icon = panel.GetComponentInChildren<DialogTooltipIcon>();
                Assert.Equal(LC.T("cold_here"), icon.Message);
                Assert.True(icon.IsVisible);
                // The bubble is the only DialogTooltip that is not the icon subclass, so Single
                // fails if there is more than one.
                var bubble = panel.GetComponentsInChildren<DialogTooltip>().Single(d => !(d is DialogTooltipIcon));
                Assert.Equal(anna.Instance, bubble.Speaker);
                // The bubble sits exactly on the screen projection of a point 2 units above the
                // speaking hero.
                Assert.Equal(Camera.main.WorldToScreenPoint(anna.Instance.transform.position + new Vector3(0f, 2f, 0f)), bubble.transform.position);
                // The log entry ends with the localised line in double quotes.
                Assert.Contains(panel.GetComponentInChildren<ScrolledGameLog>(true).GetComponentsInChildren<Text>(true), t => t.text.EndsWith("\"" + LC.T("cold_here") + "\""));

                // After 500 frames the dialog icon has been removed from the panel.
                Frames(500);
                Assert.Null(panel.GetComponentInChildren<DialogTooltipIcon>());
            });
        }
    
        /// <summary>Music and sound in the world: the story's mute and snapshot outlast a pause,
        /// its music action turns to action music for a hurt hero.</summary>
        [Fact]
        public void StoryMuteAndSnapshotSurviveThePauseAndPlayMusicFollowsHealth()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                Frames(10);
                var music = SingletonComponent<MusicManager>.Instance;
                var panel = SceneObj<GamePanel>.SceneInstance;
                // MuteMusic.mute and PlayMusic.healthValue are non-public instance fields, so they
                // are set by reflection.
                var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
                try
                {
                    var mute = new MuteMusic();
                    typeof(MuteMusic).GetField("mute", flags).SetValue(mute, true);
                    mute.Apply(R.game.env);
                    var snapshot = new UnityEngine.Audio.AudioMixerSnapshot();
                    new ChangeAudioMixerSnapshot { snapshot = snapshot }.Apply(R.game.env);
                    Assert.True(music.Mute);
                    // Applying the snapshot action leaves the snapshot in the panel's oldSnapshot.
                    // The music stays unmuted while paused and is muted again after the second
                    // Space.
                    Assert.Same(snapshot, panel.oldSnapshot);
                    Tap(KeyCode.Space);
                    Assert.False(music.Mute);
                    Tap(KeyCode.Space);
                    Assert.True(music.Mute);

                    var play = new PlayMusic();
                    // The health threshold is set to 50 and the first hero's health to 10, below
                    // it. After 100 frames the second AudioSource must be louder than the first.
                    typeof(PlayMusic).GetField("healthValue", flags).SetValue(play, 50d);
                    R.game.world.squad.Heroes.First().stats[Balance.StatType.Health].value = 10;
                    play.Apply(R.game.env);
                    Frames(100);
                    var channels = music.GetComponents<AudioSource>();
                    Assert.True(channels[1].volume > channels[0].volume);
                }
                finally
                {
                    // Runs even when an assert fails, so the music is not left muted.
                    music.Mute = false;
                }
            });
        }
    }
}
