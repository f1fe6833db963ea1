/*
 * Settings asset of general game options. Nested classes group the isometric, day, log, inventory,
 * sound and jacket values. Plain fields hold the simulation rate, character counts, loading-screen
 * delay, zone data and revision info. Several groups are properties with private setters, so other
 * code can read them but never replace them. WorldGenerationSettings looks for a
 * WorldGenerationProxy in the scene once and uses its settings over the serialized ones whenever
 * it exists.
 */
using System;
using Balance;
using FullInspector;

using UnityEngine;

namespace Balance {
    /// <summary>
    /// General minor option values that don't have a balance component.
    /// </summary>
    public class GameSettings :
        SingletonBalanceObject<GameSettings> {

        // ********************************** TYPES *********************************

        [Serializable]
        public class IsomestricSettings {
            /// <summary>
            /// Wall Z offsets for the isometric view: one for the initial placement and one general
            /// value. The code here does not show how they are applied.
            /// </summary>
            public float initWallZOffset;
            public float wallZOffset;
        }

        /// <summary>
        /// Times are kept in minutes, as the member comments say. This class does not check that
        /// startAt comes before endsAt.
        /// </summary>
        [Serializable]
        public class DayDuration {

            /// <summary>
            /// Day start time in minutes.
            /// </summary>
            public int startAt {
                get;
                private set;
            }

            /// <summary>
            /// Sleeping time in minutes.
            /// </summary>
            public int sleepTime {
                get;
                private set;
            }

            /// <summary>
            /// Day end time in minutes.
            /// </summary>
            public int endsAt {
                get;
                private set;
            }
        }

        /// <summary>
        /// Caps on stored log messages and on in-game log messages, plus the fade time of a log
        /// message. The private setters mean no code outside this class can change them.
        /// </summary>
        [Serializable]
        public class GameLogSettings {
            public int MaxLogMessagesCount {
                get;
                private set;
            }
            public int InGameLogMaxMessagesCount {
                get;
                private set;
            }

            public float LogMessageFadeTime {
                get; private set;
            }

        }

        /// <summary>
        /// Inventory limits and the special pouch. All three are read-only outside this class.
        /// </summary>
        [Serializable]
        public class InventorySettings {

            /// <summary>
            /// How many types is player able to stack
            /// </summary>
            public int StackCount {
                get;
                private set;
            }

            /// <summary>
            /// For how long confirmation button should appear
            /// </summary>
            public float RemoveItemConfirmationTime {
                get;
                private set;
            }

            /// <summary>
            /// Special pouch
            /// </summary>
            public CommonProps Pouch {
                get;
                private set;
            }
        }

        /// <summary>
        /// Music clips, one SoundConfig per character or UI sound event, and two volume amplifiers
        /// that start at 1.
        /// </summary>
        [System.Serializable]
        public class SoundSettings {

            public float musicAmplifier = 1f;

            public float soundAmplifier = 1f;

            public AudioClip idleMusic;

            public AudioClip actionMusic;

            public SoundConfig mensBreathSounds;

            public SoundConfig womensBreathSounds;

            public SoundConfig mensSnoreSounds;

            public SoundConfig womensSnoreSounds;

            public SoundConfig manDamageSound;

            public SoundConfig womanDamageSound;

            public SoundConfig inventoryAppearsSound;

            public SoundConfig inventoryCloseSound;

            public SoundConfig exchangedWindowAppearsSound;

            public SoundConfig exchangedWindowCloseSound;

            public SoundConfig newItemSound;

            public SoundConfig brokenToolSound;

            public SoundConfig wearJacketSound;

            public SoundConfig buttonClickSound;

            public SoundConfig characterSelect;

            public SoundConfig cantMoveToTargetClick;

            public SoundConfig moveToTargetClick;

            public SoundConfig cantDoTaskClick;

            public SoundConfig doTaskClick;

            public SoundConfig inGameMenuAppears;

            public SoundConfig inGameMenuClose;

            public SoundConfig toolsWindowAppears;

            public SoundConfig toolsWindowClose;

            public SoundConfig mapAppears;

            public SoundConfig mapClose;

            public SoundConfig bioAppears;

            public SoundConfig bioClose;

            public SoundConfig logPanelAppears;

            public SoundConfig logPanelClose;

            public SoundConfig mapClick;

            public SoundConfig freezingSound;

            public SoundConfig loreWindowAppears;

            public SoundConfig loreWindowClose;

            public SoundConfig recipeWindowAppears;

            public SoundConfig recipeWindowClose;

            public SoundConfig repairSound;

            public SoundConfig cultistSound;

            public SoundConfig toolBrokenSound;

                        public SoundConfig dialogAppearSound;

            public SoundConfig blizzardSnowStorm;
            
            public SoundConfig StreetSnowStorm;


            /// <summary>
            /// Without a default this stays 0 unless a value is set in the asset.
            /// </summary>
            public float SnowStormFadeDuration;

            /// <summary>
            /// Defaults to 150 unless the asset overrides it.
            /// </summary>
            public float FinalZoneMaxDistance = 150f;

        }

        /// <summary>
        /// Freezing and snow-fade values. The fade times run between alpha 0 and 1 in the
        /// directions named by their comments.
        /// </summary>
        [System.Serializable]
        public class JacketSettings {

            /// <summary>
            /// How slow Player and Stalkers get frozen
            /// </summary>
            public float defrostTemperature;

            /// <summary>
            /// Fade time from 0 alpha to 1
            /// </summary>
            public float appearSnowTime;

            /// <summary>
            /// Fade time from 1 alpha to 0
            /// </summary>
            public float disappearSnowTime;

        }
        // ********************************** FIELDS *********************************

        [NonSerialized]
        private WorldGenerationProxy proxy;

        /// <summary>
        /// The lookup runs only once, and a miss is cached too. If no WorldGenerationProxy exists
        /// at the first read, one created later is not picked up.
        /// </summary>
        [NonSerialized]
        private bool once = false;

        [SerializeField]
        private WorldGenerationSettings worldGenerationSettings;
        public WorldGenerationSettings WorldGenerationSettings {
            get {
                if (!once) {
                    once = true;
                    proxy = FindObjectOfType<WorldGenerationProxy>();
                }

                // A proxy in the scene wins over the serialized settings. If that proxy is later
                // destroyed, Unity's null check treats it as null and the serialized settings come
                // back.
                return proxy == null ? worldGenerationSettings : proxy.WorldGenerationSettings;
            }
        }
        /// <summary>
        /// openedCharactersCount is shown in the inspector only while this is true.
        /// </summary>
        public bool DontUnlockByAchievements {
            get;
            private set;
        }
        public bool SecretAchievement {
            get;
            private set;
        }

        /// <summary>
        /// Space inserts 1000 units of blank space in the inspector before timeScale, setting the
        /// fields below apart from those above.
        /// </summary>
        [Space(1000)]
        public float timeScale = 60f;

        //время в минутах которое проходит в течение секунды

        public float updateRateSec = 1f;
        //как часто обновляется имитация

        public IsomestricSettings isometricSettings;

        /// <summary>
        /// Settings groups assigned in the asset. The code here only stores them.
        /// </summary>
        public ResourceSettings resourcesSettings;

        public TagSettings tagSettings;

        public StatSettings statTypeSettings;

        public VisualSettings visual;

        public TutorialSettings tutorialSettings;

        public SaveSettings save;

        /// <summary>
        /// This reference is separate from the CheatSettings that GameBalanceSingletones publishes;
        /// nothing here links the two.
        /// </summary>
        public CheatSettings cheats;

        /// <summary>
        /// The sound, jacket and inventory groups have private setters, so their values come only
        /// from the asset.
        /// </summary>
        public SoundSettings soundSettings {
            get;
            private set;
        }

        public JacketSettings jacketSettings {
            get;
            private set;
        }

        public InventorySettings Inventory {
            get;
            private set;
        }

        //сколько кадров будет пробиваться путь одного жителя за один update
        public int pathfindingIterationsPerFrame = 100;

        /// <summary>
        /// Full Inspector's ShowIf reads the DontUnlockByAchievements property by name, so renaming
        /// that property breaks this condition.
        /// </summary>
        [FullInspector.InspectorShowIf("DontUnlockByAchievements")]
        public int openedCharactersCount;

        public int unlockedCharactersCount;

        public int charactersCount;

        public int minCharactersToStart;

        /// <summary>
        /// The loading screen waits this many frames after being disabled before it deactivates; 0
        /// hides it in the same frame.
        /// </summary>
        public int delayFramesAfterClickOnLoadingScreen;

        /// <summary>
        /// Day timing in minutes; see DayDuration.
        /// </summary>
        public DayDuration dayDuration;

        /// <summary>
        /// Log limits; see GameLogSettings.
        /// </summary>
        public GameLogSettings gameLogSettings;

        public Effect SleepEffect;

        public bool debugPathVisualizer;

        public int zonesCount;

        /// <summary>
        /// Время затраченное на перемещение между зонами в секундах
        /// </summary>
        public float loadingZoneTime = 1.5f;

        public Sprite alienShipImage;

        /// <summary>
        /// Defaults to true unless the asset sets otherwise.
        /// </summary>
        public bool devConsoleEnabled = true;

        public string feedbackURL;

        /// <summary>
        /// The release log writes svnRevision and gitRevision from this object at startup.
        /// </summary>
        public RevisionVersion revision;
    }
}
