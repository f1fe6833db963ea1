/*
 * Checks how the language setting drives translation. Switching PlayerProfile.LangCode is expected
 * to store the language under the Language preference and retranslate live scene texts. A
 * local.ini placed in the language's translation folder overrides the sheet entries for that
 * language only, and localized images and movies pick the current language's entry or fall back to
 * the first. Test objects are created inactive so that their fields can be set before the
 * components come up. Each test switches back to English in a finally block, so a failure does not
 * leak a language into later tests.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void SwitchingTheLanguageInTheProfileRetranslatesTheSceneTexts()
        {
            MainThread.Run(() =>
            {
                try
                {
                    AchievementTests.Boot();
                    // Text<T> returns the component on an inactive object, so the key is set
                    // before activation.
                    var label = Text<LocalizedText>("Label");
                    label.keyValue = "Click_to_start";
                    label.gameObject.SetActive(true);
                    var title = Text<TranslateText>("Title");
                    title.gameObject.SetActive(true);
                    title.LocalizationKey = "Language_EN";
                    // One frame lets the newly activated texts draw before they are read.
                    EngineHost.Frame();
                    Assert.Equal("Click to start", label.GetComponent<Text>().text);

                    // Setting the profile's LangCode is expected to switch the language, save it
                    // to PlayerPrefs as the enum's int and retranslate the live label, with no
                    // separate SwitchLanguage call.
                    PlayerProfile.LangCode = LanguageCode.RU;

                    Assert.Equal(LanguageCode.RU, Language.CurrentLanguage());
                    Assert.Equal((int)LanguageCode.RU, PlayerPrefs.GetInt("Language"));
                    Assert.Equal("Нажмите, чтобы начать", label.GetComponent<Text>().text);
                    // The Language_EN key still reads "English" after the switch to Russian.
                    Assert.Equal("English", title.GetComponent<Text>().text);
                }
                finally
                {
                    PlayerPrefs.DeleteKey("Language");
                    Language.SwitchLanguage(LanguageCode.EN);
                }
            });
        }

        [Fact]
        public void LocalIniOfTheLanguageComesBeforeTheSheets()
        {
            MainThread.Run(() =>
            {
                string folder = PathUtils.GetPath("data/translations/ru/");
                Language.SwitchLanguage(LanguageCode.EN);
                // English is loaded before the ini file exists, so the ini only takes effect at
                // the switch to Russian below.
                LC.T("Click_to_start");
                Directory.CreateDirectory(folder);
                // These lines show the ini rules that the asserts check: only the first '=' splits
                // key from value, spaces around it are trimmed, a literal /n becomes
                // Environment.NewLine, an empty value does not create a key, and {0} and {1} are
                // format slots.
                File.WriteAllLines(Path.Combine(folder, "local.ini"), new[]
                {
                    "Click_to_start = Жми=старт",
                    "Two_lines = раз/nдва",
                    "Empty =",
                    "Progress = {0} из {1}",
                });
                try
                {
                    Language.SwitchLanguage(LanguageCode.RU);

                    Assert.Equal("Жми=старт", LC.T("Click_to_start"));
                    Assert.Equal("раз" + System.Environment.NewLine + "два", LC.T("Two_lines"));
                    // Progress is formatted with the arguments 2 and 3 in place of {0} and {1},
                    // which gives "2 из 3".
                    Assert.Equal("2 из 3", LC.T("Progress", 2, 3));
                    // A key that is not in the ini still comes from the sheets.
                    Assert.Equal("Русский", LC.T("Language_RU"));
                    Assert.True(LC.HasKey("Two_lines") && LC.HasKey("Language_RU"));
                    Assert.False(LC.HasKey("Empty"));
                    // A key with no entry is returned as its own name.
                    Assert.Equal("Empty", LC.T("Empty"));

                    Language.SwitchLanguage(LanguageCode.EN);
                    Assert.Equal("Click to start", LC.T("Click_to_start"));
                    // The ini keys belong to Russian only, so they are gone after the switch back
                    // to English.
                    Assert.False(LC.HasKey("Two_lines"));
                }
                finally
                {
                    // The whole translations folder is removed, not only the ru folder that this
                    // test created.
                    Directory.Delete(PathUtils.GetPath("data/translations"), true);
                    Language.SwitchLanguage(LanguageCode.EN);
                }
            });
        }

        [Fact]
        public void LocalizedArtTakesTheCurrentLanguagesEntryOrElseTheFirst()
        {
            MainThread.Run(() =>
            {
                try
                {
                    Language.SwitchLanguage(LanguageCode.RU);
                    Sprite en = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
                    Sprite ru = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
                    Image both = Picture(new LocalizedAsset.LocalizedSprite { language = LanguageCode.EN, sprite = en },
                        new LocalizedAsset.LocalizedSprite { language = LanguageCode.RU, sprite = ru });
                    // With no Russian entry, the image falls back to the first entry in its list,
                    // which here is English.
                    Image enOnly = Picture(new LocalizedAsset.LocalizedSprite { language = LanguageCode.EN, sprite = en });
                    Assert.Same(ru, both.sprite);
                    Assert.Same(en, enOnly.sprite);

                    var movieEn = new MovieTexture();
                    var movieRu = new MovieTexture();
                    var screen = new GameObject("Screen");
                    // The screen stays inactive until Movies is set, so the component comes up
                    // with its list already filled in.
                    screen.SetActive(false);
                    screen.AddComponent<MeshRenderer>();
                    var movie = screen.AddComponent<LocalizedMovieTexture>();
                    AchievementTests.Set(movie, "Movies", new System.Collections.Generic.List<LocalizedMovieTexture.LocalizedMovie>
                    {
                        new LocalizedMovieTexture.LocalizedMovie { Language = LanguageCode.EN, Movie = movieEn },
                        new LocalizedMovieTexture.LocalizedMovie { Language = LanguageCode.RU, Movie = movieRu },
                    });
                    screen.SetActive(true);
                    Assert.Same(movieRu, screen.GetComponent<Renderer>().material.mainTexture);
                    // Changing the profile language swaps the renderer's texture while the object
                    // stays active.
                    PlayerProfile.LangCode = LanguageCode.EN;
                    Assert.Same(movieEn, screen.GetComponent<Renderer>().material.mainTexture);
                }
                finally
                {
                    PlayerPrefs.DeleteKey("Language");
                    Language.SwitchLanguage(LanguageCode.EN);
                }
            });
        }

        /// <summary>
        /// Builds an inactive image and adds Image before LocalizedImage, so the Image exists when
        /// activation brings the localized component up with its sprites set.
        /// </summary>
        private static Image Picture(params LocalizedAsset.LocalizedSprite[] sprites)
        {
            var gameObject = new GameObject("Picture", typeof(RectTransform));
            gameObject.SetActive(false);
            var image = gameObject.AddComponent<Image>();
            AchievementTests.Set(gameObject.AddComponent<LocalizedImage>(), "sprites", new System.Collections.Generic.List<LocalizedAsset.LocalizedSprite>(sprites));
            gameObject.SetActive(true);
            return image;
        }

        /// <summary>
        /// Adds a Text to the inactive object before adding T, and returns T so that the caller can
        /// set its key before activating it.
        /// </summary>
        private static T Text<T>(string name) where T : Component
        {
            var gameObject = new GameObject(name, typeof(RectTransform));
            gameObject.SetActive(false);
            gameObject.AddComponent<Text>();
            return gameObject.AddComponent<T>();
        }
    }
}
