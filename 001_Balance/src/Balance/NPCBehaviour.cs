using System;

using FullInspector;

using UnityEngine;

namespace Balance {
    public class NPCBehaviour : BalanceObject<NPCBehaviour> {
        public enum DisappearanceType {
            None,
            Time
        }

        /// <summary>
        /// Дистанция, с которой можно накладывать эффекты
        /// </summary>
        public float AnomalyDistance { get; private set; }

        /// <summary>
        /// Эффект, который накладывается
        /// </summary>
        public EffectIntroducerContainer Effects { get; private set; }

        /// <summary>
        /// Дистанция, с которой можно нападать       
        /// </summary>
        public float AnimationAttackDistance { get; private set; }

        /// <summary>
        /// Эффект, который накладывается при атаке
        /// </summary>
        public EffectIntroducerContainer AttackEffects { get; private set; }

        /// <summary>
        /// Префаб с частицами атаки
        /// </summary>
        public AssetRef<GameObject> AttackParticlesPrefab { get; private set; }

        /// <summary>
        /// Префаб с сэмплами
        /// </summary>
        public AssetRef<GameObject> Samples { get; private set; }

        /// <summary>
        /// Exposed read-only through TimeScale.
        /// </summary>
        [SerializeField]
        float timeScale = 0.5f;

        /// <summary>
        /// Скорость разворота
        /// </summary>
        public float AngularSpeed = 360;

        /// <summary>
        /// Ускорение за пределами рабочей зоны
        /// </summary>
        public float OutdoorAcceleration = 3;            

        /// <summary>
        /// Ускорение в рабочей зоне
        /// </summary>
        public float IndoorAcceleration = 5;

        /// <summary>
        /// Расстояние до цели, с которой двигается и атакует нпс
        /// </summary>
        public float StoppingDistance { get; private set; }      

        /// <summary>
        /// Interactions this NPC starts with heroes or props it reaches.
        /// </summary>
        public IHolderInteraction[] Interactions { get; private set; }

        /// <summary>
        /// One step of the task chain; PursuitTime is shown in the inspector only when Pursuit is
        /// set.
        /// </summary>
        public struct TaskDesc {
            public Task Task { get; private set; }

            public float Distance { get; private set; }

            public bool Pursuit { get; private set; }

            /// <summary>
            /// The string must match the property name exactly or the inspector condition breaks
            /// silently.
            /// </summary>
            [InspectorShowIf("Pursuit")]
            public float PursuitTime { get; private set; }
        }

        /// <summary>
        /// Задачи, через которые проходит нпс
        /// </summary>
        public TaskDesc[] Tasks { get; private set; }

        public float TimeScale { get { return timeScale; } }

        /// <summary>
        /// Должен гарантированно преследовать героя
        /// </summary>
        public bool AlwaysPursuitTask { get; private set; }

        /// <summary>
        /// Дистанция, с которой нпс преследует героя
        /// </summary>
        public float PursuitHeroDistance { get; private set; }

        /// <summary>
        /// Критерий отбора героя, который подойдёт, чтобы быть преследуемым
        /// </summary>
        public ICharacterSelector HeroToPursuit { get; private set; }

        /// <summary>
        /// Тип исчезновения
        /// </summary>
        public DisappearanceType Disappearance { get; private set; }

        /// <summary>
        /// Время жизни
        /// </summary>
        [InspectorShowIf("Disappearance", DisappearanceType.Time)]
        public float LifeTime { get; private set; }

        /// <summary>
        /// Установка задач при исчезновении
        /// </summary>
        public Task[] DisappearanceTasks { get; private set; }

        /// <summary>
        /// Неустрашимый, не боится света
        /// </summary>
        public bool FearLess { get; private set; }

        /// <summary>
        /// Чувствителен к свету
        /// </summary>
        public bool LightSensitive { get; private set; }

        /// <summary>
        /// Дистанция, с которой нпс отпугивается фонариком
        /// </summary>
        [InspectorShowIf("LightSensitive")]
        public float FlashlightDistance { get; private set; }

        /// <summary>
        /// Ускорение, которое набирает нпс при попадании фонарика
        /// </summary>
        [InspectorShowIf("LightSensitive")]
        public float FlashlightAcceleration { get; private set; }

        /// <summary>
        /// На сколько градусов нпс меняет вектор движения при каждом шаге попытки вычислить точку убегания от света
        /// </summary>
        [InspectorShowIf("LightSensitive")]
        public float RetreatAngleStep { get; private set; }

        /// <summary>
        /// Сколько раз нпс меняет вектор убегания
        /// </summary>
        [InspectorShowIf("LightSensitive")]
        public int RetreatAngleAttempts { get; private set; }

        /// <summary>
        /// Дистанция, до которой нпс убегает от света
        /// </summary>
        [InspectorShowIf("LightSensitive")]
        public Range<float> RetreatDistance = new Range<float> { min = 20, max = 30 };

        /// <summary>
        /// Действие, применяемое к герою при попадании в луч фонарика
        /// </summary>
        [InspectorShowIf("LightSensitive")]
        public ICharacterModifyAction HeroLightAction { get; private set; }

        /// <summary>
        /// Чуввствителен к температуре
        /// </summary>
        public bool TemperatureSensitive { get; private set; }

        /// <summary>
        /// Реагирует на холод определённой температуры
        /// </summary>
        [InspectorShowIf("TemperatureSensitive")]
        public Comparator<float> Temperature { get; private set; }

        /// <summary>
        /// Чувствителен к чему-то либо свету либо температуре
        /// </summary>
        public bool FearAnything { get { return LightSensitive || TemperatureSensitive; } }

        /// <summary>
        /// Действие, вызываемое при входе в состояние страха
        /// </summary>
        [InspectorShowIf("FearAnything")]
        public ICharacterModifyAction OnEnterFear { get; private set; }

        /// <summary>
        /// Действие, вызываемое при выходе состояния страха, каким бы он ни был
        /// </summary>
        [InspectorShowIf("FearAnything")]
        public ICharacterModifyAction OnExitFear { get; private set; }

        /// <summary>
        /// Ускорение NPC поблизости дверей
        /// </summary>
        public bool SpeedUpNearDoor { get; private set; }
          
        /// <summary>
        /// Дистанция, на которой работает ускорение рядом с дверьми
        /// </summary>
        [InspectorShowIf("SpeedUpNearDoor")]
        public float SpeedUpNearDoorDistance { get; private set; }

        /// <summary>
        /// Звук бега или шагов
        /// </summary>
        public SoundConfig WalkSound { get; private set; }

        /// <summary>
        /// Звук страха
        /// </summary>
        public SoundConfig FearSound { get; private set; }

        /// <summary>
        /// Звук появления
        /// </summary>
        public SoundConfig AppearanceSound { get; private set; }

        /// <summary>
        /// Звук исчезновения
        /// </summary>
        public SoundConfig DisappearanceSound { get; private set; }

        /// <summary>
        /// Звук атаки
        /// </summary>
        public SoundConfig AttackSound { get; private set; }

        /// <summary>
        /// Создаёт конфигурацию эффектов для указанного персонажа
        /// </summary>
        public AnomalyEffectApplier.Config CreateConfig(Character who) {
            // Copies only the effect and attack fields; movement, fear and sound settings are not
            // part of the applier config.
            var config = new AnomalyEffectApplier.Config();
            config.character = who;
            config.particles = AttackParticlesPrefab;
            config.effects = Effects;
            config.attackEffects = AttackEffects;
            config.effectDistance = AnomalyDistance;
            config.attackDistance = AnimationAttackDistance;

            return config;
        }
    }
}
