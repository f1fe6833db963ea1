/*
 * Defines the stat model. StatType names a stat and compares by name. Stat holds a value clamped
 * between its own min and max. Stats maps types to Stat instances. StatValue is one configured
 * change that finds its Stat by type and edits the value or the bounds, writing the bounds through
 * SetMinMax before it assigns the value, so the clamp in the value setter uses the new bounds.
 * StatsValue and StatPreset are plain config holders that pick a number by a Low, Medium or High
 * level.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;



namespace Balance
{
    public class StatsValue {
        public float low, medium, high;

        /// <summary>
        /// Maps a level to its field; any enum value other than Low, Medium and High falls back to
        /// medium.
        /// </summary>
        public float Value(CharacterStatValue statValue)
        {
            switch (statValue)
            {
                case CharacterStatValue.Low:
                    return low;
                case CharacterStatValue.Medium:
                    return medium;
                case CharacterStatValue.High:
                    return high;
            }
            return medium;
        } 
    }

    public class StatPreset : BalanceObject<StatPreset>
    {
        public Stat[] stats;
        public StatsValue CoolingRate,
                          WalkSpeed,
                          RunSpeed;

        public string CoolingRateDescription, WalkSpeedDescription, RunSpeedDescription;
    }

    /// <summary>
    /// A stat's identity is its name only: two separate instances with the same name are equal,
    /// hash alike and therefore find the same entry in a Stats dictionary.
    /// </summary>
    public class StatType {
        public static readonly StatType Health = new StatType() { name = "Health" };
        public static readonly StatType Food = new StatType() { name = "Food"};
        public static readonly StatType Stamina = new StatType() { name = "Stamina"};
        public static readonly StatType Warmth = new StatType() { name = "Warmth"};
        public static readonly StatType WarmthRate = new StatType() { name = "WarmthRate" };

        public string name { get; set;}

        public override string ToString()
        {
            return this.name;
        }

        /// <summary>
        /// Also accepts a plain string and compares it to name, so a StatType equals the string of
        /// its own name.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            string str = obj as string;
            if (str != null)
            {
                return name == str;
            }

            StatType type = obj as StatType;
            if (type == null)
            {
                return false;
            }
            return this.name == type.name;
        }

        /// <summary>
        /// The hash matches Equals by using only the name; a null name hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            if (name == null)
                return 0;
            return name.GetHashCode();
        }
  	  
        /// <summary>
        /// The reference check covers the case where both sides are null; otherwise a null on
        /// either side gives false before the names are compared.
        /// </summary>
        public static bool operator ==(StatType a, StatType b)
        {
            if (object.ReferenceEquals(a,b))
                return true;
            if (object.ReferenceEquals(a, null) || object.ReferenceEquals(b, null))
                return false;
            return a.name == b.name;
        }
 
        public static bool operator !=(StatType a, StatType b)
        {
            return !(a == b);
        }

        public static implicit operator string(StatType type) {
            return type.name;
        }

        /// <summary>
        /// Builds a fresh instance on each conversion; lookups still work because equality and
        /// hashing are name-based.
        /// </summary>
        public static implicit operator StatType(string name) {
            return new StatType() { name = name };
        }
    }

    /// <summary>
    /// Keyed by StatType, so lookups with a converted string work through the name-based hash and
    /// Equals. Srtength, Accuracy and Intelligence are separate integer specialities, not
    /// dictionary entries.
    /// </summary>
    public class Stats : Dictionary<StatType, Stat> {
        public int Srtength, Accuracy, Intelligence;

        /// <summary>
        /// Unknown specialities give 0.
        /// </summary>
        public int GetSpeciality(Speciality speciality)
        {
            switch (speciality)
            {
                case Speciality.Accuracy:
                    return Accuracy;
                case Speciality.Srtength:
                    return Srtength;
                case Speciality.Intelligence:
                    return Intelligence;
            }
            return 0;
        }

        /// <summary>
        /// A linear scan with strict less-than, so on a tie the first stat seen in enumeration
        /// order wins; returns null when the dictionary is empty.
        /// </summary>
        public Stat FindMin()
        {
            Stat minStat = null;
            double minValue = double.MaxValue;
            foreach (Stat stat in Values)
            {
                if (stat.value < minValue)
                {
                    minStat = stat;
                    minValue = stat.value;
                }
            }
            return minStat;
        }

        public override string ToString()
        {
            string representation = "Stats:\n";
            foreach (var stat in Values)
            {
                representation += stat.ToString() + "\n";
            }
            return representation;
        }
    }

    /// <summary>
    /// One configured change to a single stat, chosen by modify; the inspector shows only the
    /// fields that mode uses.
    /// </summary>
    [Serializable]
    public class StatValue
    {
        /// <summary>
        /// Value, Min and Max shift the value or one bound by amount times dt. ValueAndMax adds
        /// value unscaled but scales the max. All shifts all three. Percent adds a share of the
        /// current range. MultiplyIgnoreTime multiplies the value and ignores dt.
        /// </summary>
        public enum ModificationType
        {
            Value,
            Min,
            Max,
            ValueAndMax,
            All,
            Percent,
            MultiplyIgnoreTime
        }


        [SerializeField] private ModificationType modify;

        [FullInspector.InspectorShowIf("modify", ModificationType.ValueAndMax, ModificationType.Value, ModificationType.All)]
        [SerializeField] double value;

        [FullInspector.InspectorShowIf("modify", ModificationType.Min, ModificationType.All)]
        [SerializeField] double minValue;

        [FullInspector.InspectorShowIf("modify", ModificationType.ValueAndMax, ModificationType.Max, ModificationType.All)]
        [SerializeField] double maxValue;

        [FullInspector.InspectorShowIf("modify", ModificationType.Percent)]
        [SerializeField] double percent;

        [FullInspector.InspectorShowIf("modify", ModificationType.MultiplyIgnoreTime)]
        [SerializeField] double multiplicator;

        /// <summary>
        /// The stat this change targets; ApplyToStat leaves a Stat of any other type untouched.
        /// </summary>
        public StatType type { get; private set; }

        /// <summary>
        /// Reports the flat value only for Value and All; every other mode, ValueAndMax included,
        /// gives 0.
        /// </summary>
        public double GetValue()
        {
            if (modify == ModificationType.Value || modify == ModificationType.All)
            {
                return value;
            }
            return 0;
        }


        /// <summary>
        /// Добавляет значение к этому статусу, удаляя всвязи с этим из параметра dt вермя обновления
        /// </summary>
        public void ApplyToStat(Stats stats, double dt = 1 /*сек*/)
        {
            // A stat missing from the dictionary is skipped silently.
            Stat stat;
            if (stats.TryGetValue(type, out stat))
                ApplyToStat(stat, dt);
        }

        /// <summary>
        /// Добавляет значение к этому статусу, удаляя всвязи с этим из параметра dt вермя обновления
        /// </summary>
        public void ApplyToStat(Stat stat, double dt = 1 /*сек*/)
        {
			
            // Types are matched by name through the overloaded ==.
            if (stat.type == type)
            {
				// Works on local copies. The locals minValue and maxValue shadow the fields, so
				// this. is needed to read the configured amounts.
				double newStatValue =  stat.value;
				double maxValue =  stat.maxValue;
				double minValue =  stat.minValue;
                // Examples: Value with value -10 and dt 0.5 lowers the stat by 5. Percent with
                // range 0..100, percent 0.01 and dt 2 adds (100-0)*0.01*2 = 2. MultiplyIgnoreTime
                // with 0.5 halves the value whatever dt is.
                switch (modify)
                {
					case ModificationType.Value:
						newStatValue += value * dt;
						break;
					case ModificationType.Min:
						minValue += this.minValue * dt;
						break;
					case ModificationType.Max:
						maxValue += this.maxValue * dt;
						break;
					case ModificationType.ValueAndMax:
						newStatValue += value;
						maxValue += this.maxValue * dt;
						break;
					case ModificationType.All:
						newStatValue += value * dt; 
						minValue += this.minValue  * dt;  
						maxValue +=  this.maxValue * dt;  
						break;
					case ModificationType.Percent:
						// Uses the range as it was before this call, since Percent never alters
						// the bounds.
						newStatValue += (maxValue - minValue) * percent * dt;  
						break;	
					case ModificationType.MultiplyIgnoreTime:
						newStatValue *= multiplicator;
                    break;
                }
				// Bounds go in first so the value setter clamps against the new range, and it may
				// fire the restore action if the value now reaches the max.
				stat.SetMinMax(minValue, maxValue);
				stat.value = newStatValue;
                
            }
        }   

        /// <summary>
        /// The type name and label are joined with no separator, e.g. HealthValue: 5.
        /// </summary>
        public override string ToString()
        {
            switch (modify)
            {
                case ModificationType.Value:
                    return type.name + "Value: " + value;
                case ModificationType.Min:
                    return type.name + "minValue: " + minValue;
                case ModificationType.Max:
                    return type.name + "maxValue: " + maxValue;
                case ModificationType.ValueAndMax:
                    return type.name + "Value: " + value + "maxValue: " + maxValue;
                case ModificationType.All:
                    return type.name + "Value: " + value + "minValue: " + minValue + "maxValue: " + maxValue;
                case ModificationType.Percent:
                    return type.name + "Percent: " + percent;
                case ModificationType.MultiplyIgnoreTime:
                    return type.name + "Multiplicator: " + multiplicator;
                default:
                    return base.ToString(); 
            }
        } 
    }

    /// <summary>
    /// A live stat: its value is kept within minValue and maxValue, and the owning entity receives
    /// onRestoreStat when the value reaches the max.
    /// </summary>
    [Serializable]
    public class Stat
    {
        
        [HideInInspector]
        [SerializeField] CharacterEntity entity;
        public StatType type;
    
        /// <summary> 
        /// Поле задействует хак № 2 для циклических зависимостей
        /// </summary>

        [SerializeField] ICharacterModifyAction onRestoreStat;

        [SerializeField]
        protected double _value = 0,
          _minValue = 0,
          _maxValue = 0;

        /// <summary>
        /// Unconfigured stats start with the widest double range, so the clamp does not restrict
        /// them.
        /// </summary>
        public Stat()
        {
            SetMinMax(double.MinValue, double.MaxValue);
        }

        /// <summary>
        /// Makes a per-entity copy of a template: copies bounds, type and raw value, binds to the
        /// given entity and reuses the template's restore action.
        /// </summary>
        public Stat(Stat stat, CharacterEntity entity)
        {
            SetMinMax(stat.minValue, stat.maxValue);
            type = stat.type;
            _value = stat._value;
            this.entity = entity;
            this.onRestoreStat = stat.onRestoreStat;
        }

        public double maxValue
        {
            get { return _maxValue; }
        }

        public double minValue
        {
            get { return _minValue; }
        }

        /// <summary> Указывать именно этот метод, а не установку в maxValue и minValue индивидуально. </summary>
        public void SetMinMax(double minValue, double maxValue)
        {
            // Does not re-clamp the current value; it is clamped only on the next assignment to
            // value.
            _minValue = minValue;
            _maxValue = maxValue;
        }
        

        ///<summary>Параметр value безопасен в применении и не даст значению никогда быть
        ///меньше значения minValue и больше maxValue </summary>
        public double value
        {
            get
            {
                return this._value;
            }
            set
            {
                // Remembers whether the value was below the max before the change, so the action
                // fires only on the transition up to the max. Example: max 100 and value 90, then
                // set 120 gives a stored 100 and the action fires; setting 120 again fires
                // nothing.
                var preValue = this._value < this._maxValue;
                this._value = MathfExt.Clamp(value, _minValue, _maxValue);
                if (preValue && this._value >= this._maxValue) {
                    entity.HandleAction(onRestoreStat);
                }
            }
        }

        /// <summary>
        /// Position within the range as a fraction from 0 to 1: min 0, max 200 and value 50 give
        /// 0.25. A zero-width range gives 0 instead of dividing by zero.
        /// </summary>
        public double percent
        {
            get
            {
                if (maxValue - minValue == 0)
                {
                    return 0;
                }
                else
                {
                    return (value - minValue) / (maxValue - minValue);
                }
            }
            set
            {
                // Writes the backing field directly, so unlike value it neither clamps nor fires
                // the restore action.
                this._value = minValue + (maxValue - minValue) * value;
            }
        }

        public override string ToString()
        {
            // Type first, then the value with two decimals, e.g. [Health:42.00].
            return string.Format("[{1}:{0,1:f2}]", value, this.type);
        }
    }
}
