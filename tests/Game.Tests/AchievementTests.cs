/*
 * Tests for the achievement flow on a booted game. Each test loads the boot scene through Boot,
 * then works with the SDK singleton that the scene sets up. The first test raises the games_won
 * stat step by step and checks three things: when the achievement unlocks, that the unlock is
 * logged, and how a character-selection icon locked behind that achievement changes. The second
 * test reads story conditions from balance JSON and checks them against the SDK stat and the game
 * settings' secret-achievement flag. Both tests change state shared through the SDK and
 * B.gameSettings.
 */
using System.Collections.Generic;
using System.Linq;
using Balance;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class AchievementTests
    {
        /// <summary>
        /// The tag is matched by its name, so this is the same stat that the JSON conditions below
        /// name as games_won.
        /// </summary>
        private static readonly PlayerStatTag gamesWon = new PlayerStatTag { name = "games_won" };

        /// <summary>Loads the boot scene and runs its first frame, as the start does.</summary>
        internal static void Boot()
        {
            EngineHost.RegisterScene(BootScene.Name, BootScene.Build);
            UnityEngine.SceneManagement.SceneManager.LoadScene(BootScene.Name);
            EngineHost.Frame();
            EngineHost.Frame();
        }

        [Fact]
        public void StatReachingTheConditionUnlocksTheAchievementAndTheHeroIcon()
        {
            MainThread.Run(() =>
            {
                var messages = new List<string>();
                // Collects every logged message, so the test can check both the Steam warning and
                // the number of unlock messages.
                Logger.OnLogEventDelegate handler = (ref LogEvent e) => messages.Add(e.message);
                Logger.OnLogEvent += handler;
                try
                {
                    Boot();
                    SDK sdk = SDK.Instance;
                    Achievement unlock3rd = sdk.Achievements.Achs.Single();
                    // The boot scene runs without Steam, so this warning is expected and the SDK
                    // keeps its stats locally.
                    Assert.Contains("[Global] SteamManager is not initialized!", messages);
                    Assert.Equal(0, sdk.GetStat(gamesWon));

                    var character = ScriptableObject.CreateInstance<CharacterDescription>();
                    typeof(CharacterDescription).GetProperty("UnlockAchievement").SetValue(character, unlock3rd);
                    var icon = HeroIcon();
                    icon.Init(character, () => { });
                    EngineHost.Frame();
                    Assert.False(icon.IsAvailable);
                    // The tooltip shows progress toward the unlock, here 0 of the 3 wins the
                    // condition asks for.
                    Assert.Equal("Win 3 games (0/3)", icon.GetComponent<UniversalTooltip>().textKey);

                    sdk.SetStat(gamesWon, 2);
                    Assert.False(sdk.GetAchievement(unlock3rd));
                    sdk.SetStat(gamesWon, 3);
                    Assert.True(sdk.GetAchievement(unlock3rd));
                    // Raising the stat past the threshold must not unlock the achievement again:
                    // Assert.Single checks that exactly one unlock message was logged across the
                    // 2, 3 and 4 updates.
                    sdk.SetStat(gamesWon, 4);
                    Assert.Single(messages, "[Global] Achieved Unlock3rdCharacter!");

                    // The icon only picks up the unlock on a later frame, so the checks below come
                    // after this one.
                    EngineHost.Frame();
                    Assert.True(icon.IsAvailable);
                    Assert.True(icon.GetComponentInChildren<Button>().interactable);
                    Assert.False(icon.GetComponent<UniversalTooltip>().enabled);
                }
                finally
                {
                    // Unsubscribes even when an assert fails, so later tests do not keep adding to
                    // this list.
                    Logger.OnLogEvent -= handler;
                }
            });
        }

        [Fact]
        public void StoryConditionsReadTheSdkStatsAndTheSecretFlag()
        {
            MainThread.Run(() =>
            {
                Boot();
                // "$type" makes the serializer build the nested StatCondition type. The condition
                // holds only when games_won is greater than 1.
                var byAchievement = Read<AchCondition>("{\"condition\": {\"$type\": \"Achievement+StatCondition\", \"comparator\": {\"compareOperator\": \"Greater\", \"value\": 1}, \"stat\": {\"name\": \"games_won\"}}}");
                var byStat = Read<AchievementStatCondition>("{\"comparator\": {\"compareOperator\": \"Less\", \"value\": 2}, \"stat\": {\"name\": \"games_won\"}}").Create(null);
                var secret = new SecretAchievementEnabled().Create(null);
                var secretTrigger = new SecretAchievementEnabledTrigger();
                // With games_won at 0 and the flag off, only the "Less than 2" condition holds.
                Assert.Equal((false, true, false, false), (byAchievement.CanTrigger(null), byStat.IsMet, secret.IsMet, secretTrigger.CanTrigger(null)));

                SDK.Instance.SetStat(gamesWon, 2);
                typeof(GameSettings).GetProperty("SecretAchievement").SetValue(B.gameSettings, true);
                try
                {
                    Assert.Equal((true, false, true, true), (byAchievement.CanTrigger(null), byStat.IsMet, secret.IsMet, secretTrigger.CanTrigger(null)));
                }
                finally
                {
                    // Puts the flag back even when an assert fails, because other tests see the
                    // same game settings.
                    typeof(GameSettings).GetProperty("SecretAchievement").SetValue(B.gameSettings, false);
                }
            });
        }

        /// <summary>Reads balance data as the balance loader does.</summary>
        private static T Read<T>(string json)
        {
            FullSerializer.fsData data;
            // AssertSuccess throws if parsing or deserializing fails, so bad JSON fails the test
            // right here.
            FullSerializer.fsJsonParser.Parse(json, out data).AssertSuccess();
            T value = default(T);
            new FullSerializer.fsSerializer().TryDeserialize(data, ref value).AssertSuccess();
            return value;
        }

        /// <summary>The selection screen's icon, with the parts its prefab gives it.</summary>
        private static CharactersSelectionPersonageIcon HeroIcon()
        {
            var gameObject = new GameObject("Icon", typeof(RectTransform));
            // While the object is inactive, Unity holds back Awake and OnEnable on the added
            // components. They run at SetActive(true), after the reflected fields are filled in.
            gameObject.SetActive(false);
            gameObject.AddComponent<UniversalTooltip>();
            var icon = gameObject.AddComponent<CharactersSelectionPersonageIcon>();
            Set(icon, "icon", Child(gameObject, "Icon").AddComponent<Image>());
            Set(icon, "padlockIcon", Child(gameObject, "Padlock"));
            Set(icon, "selected", Child(gameObject, "Selected"));
            Set(icon, "back", Child(gameObject, "Back").AddComponent<Image>());
            Set(icon, "button", Child(gameObject, "Button").AddComponent<Button>());
            Child(gameObject, "Drag").AddComponent<DragableObject>();
            gameObject.SetActive(true);
            return icon;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        internal static void Set(object target, string name, object value)
        {
            var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
            var type = target.GetType();
            // GetField does not return a base class's private fields when asked on a derived type,
            // so the loop climbs BaseType until some type in the chain declares the field.
            while (type.GetField(name, flags) == null)
                type = type.BaseType;
            type.GetField(name, flags).SetValue(target, value);
        }
    }
}
