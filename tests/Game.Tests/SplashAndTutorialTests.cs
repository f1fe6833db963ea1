/*
 * Builds bare game objects on the main thread and drives the splash components directly. FadeLogic
 * is stepped frame by frame to check its alpha curve and its self-destruction.
 * MovieTexturePlayOnEnable is enabled with no movie to check that its end event fires during that
 * same call.
 */
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    /// <summary>The fading and movie parts of the splashes (the tutorial run is in TutorialRunTests).</summary>
    public class SplashAndTutorialTests
    {
        [Fact]
        public void FadeLogicFadesInHoldsFadesOutAndIsDestroyed()
        {
            MainThread.Run(() =>
            {
                // The object needs a RectTransform and an Image so that FadeLogic has a colour to
                // fade.
                var gameObject = new GameObject("Fading", typeof(RectTransform));
                var image = gameObject.AddComponent<Image>();
                var fade = gameObject.AddComponent<FadeLogic>();
                fade.destroyOnFinish = true;
                // Traced by frame count: transparent after 2 frames, opaque after 57, midway in
                // its fade-out after 127, and destroyed by 182.
                Frames(2);
                Assert.Equal(0f, image.color.a, 2);
                Frames(55);
                Assert.Equal(1f, image.color.a, 2);
                Frames(70);
                Assert.InRange(image.color.a, 0.1f, 0.9f);
                // Unity's overloaded == reports a destroyed object as null, which is how the next
                // check sees the destruction.
                Assert.False(gameObject == null);
                Frames(55);
                Assert.True(gameObject == null);
            });
        }

        [Fact]
        public void AMovieSplashWithoutAMovieEndsAtOnce()
        {
            MainThread.Run(() =>
            {
                var gameObject = new GameObject("Movie");
                // The object starts inactive so that the player's enable logic runs only at
                // SetActive(true), after the listener is attached.
                gameObject.SetActive(false);
                gameObject.AddComponent<MeshRenderer>();
                var player = gameObject.AddComponent<MovieTexturePlayOnEnable>();
                // The end event is created by hand because the component is added from code rather
                // than from a scene.
                player.OnMovieEnd = new UnityEngine.Events.UnityEvent();
                bool ended = false;
                player.OnMovieEnd.AddListener(() => ended = true);
                gameObject.SetActive(true);
                // No frame passes in between, so the end event must fire during SetActive itself.
                Assert.True(ended);
            });
        }
    }
}
