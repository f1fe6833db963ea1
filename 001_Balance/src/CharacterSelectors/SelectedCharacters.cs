/*
 * Holds the character filters used by balance configuration. Each class implements
 * ICharacterSelector and turns an input sequence of CharacterEntity into a subset, set up through
 * its serialized fields. Most are plain filters over the input. Complex chains other selectors.
 * CharacterByRoom asks an IRoomSelector for rooms first, and CharacterByDistanceSelector applies a
 * nested selector and then checks distances to props. Where-based results are lazy, so they
 * reflect live scene and world state at the moment they are enumerated.
 */
using System.Collections;
using System.Collections.Generic;
using Balance;
using FullInspector;
using UniLinq;
using UnityEngine;

namespace CharacterSelectors
{
    /// <summary>
    /// Возвращает выбранного в данный момент в игре персонажа
    /// </summary>
    public class SelectedCharacters : ICharacterSelector
    {
        /// <summary>
        /// Prefers the hero currently controlled by the scene's CharacterMoveController. If there
        /// is none, it falls back to the Instance of the first input entity, when that is a Hero.
        /// It always yields exactly one element, which is null when neither source gives a Hero, so
        /// callers must accept a null entry. With no selected hero, an empty input makes First
        /// throw.
        /// </summary>
        public IEnumerable<CharacterEntity> GetCharacters(IEnumerable<CharacterEntity> characters)
        {
            Hero character = SceneObj<CharacterMoveController>.SceneInstance.CurrentCharacter;

            if (character == null)
                character = characters.First().Instance as Hero;

            return Enumerable.Repeat(character == null ? null : character.Entity, 1);
        }
    }
    
    /// <summary>
    /// Возвращает случайных персонажей
    /// </summary>
    public class RandomCharacters : ICharacterSelector
    {
        /// <summary>
        /// Number of characters that GetRandomArray draws from the materialised input.
        /// </summary>
        [SerializeField]
        private int count;
        
        public IEnumerable<CharacterEntity> GetCharacters(IEnumerable<CharacterEntity> characters)
        {
            var chars = characters.ToList();
            return chars.GetRandomArray(count);
        }
    }
    
    /// <summary>
    /// Возвращает всех переданных персонажей
    /// </summary>
    public class AllCharacters : ICharacterSelector
    {
        public IEnumerable<CharacterEntity> GetCharacters(IEnumerable<CharacterEntity> characters)
        {
            // Passes the input through unchanged as the same sequence object.
            return characters;
        }
    }
    
    /// <summary>
    /// Возвращает персонажей, для которых выполняется условие
    /// </summary>
    public class CharactersByCondition: ICharacterSelector
    {
        [SerializeField]
        private ITriggerCondition condition;
        
        public IEnumerable<CharacterEntity> GetCharacters(IEnumerable<CharacterEntity> characters)
        {
            // condition.CanTrigger is evaluated per character only when the result is enumerated,
            // and again on every re-enumeration.
            return characters.Where(c => condition.CanTrigger(c));
        }
    }
    
    /// <summary>
    /// Возвращает персонажей с заданным описанием
    /// </summary>
    public class CharacterByDesciption : ICharacterSelector
    {
        [SerializeField]
        private CharacterDescription character;
        
        public IEnumerable<CharacterEntity> GetCharacters(IEnumerable<CharacterEntity> characters)
        {
            // Matching uses == against the configured description, so it depends on how
            // CharacterDescription defines equality.
            return characters.Where(x => x.Description == character);
        }
    }
    
    /// <summary>
    /// Возвращает персонажей с заданным описанием
    /// </summary>
    public class CharactersByDescriptions : ICharacterSelector
    {
        /// <summary>
        /// When true, at most one character per description is returned.
        /// </summary>
        [SerializeField] 
        private bool distinct;
        
        [SerializeField]
        private List<CharacterDescription> descriptions;

        public IEnumerable<CharacterEntity> GetCharacters(IEnumerable<CharacterEntity> characters)
        {
            var result = characters.Where(character => descriptions.Contains(character.Description));
            // Input order is kept. With distinct set, entities that share a description collapse
            // to one, e.g. entities with descriptions A, A, B give two results.
            return distinct ? result.DistinctBy(character => character.Description) : result;
        }
    }
    
    /// <summary>
    /// Возвращает персонажей с заданным эффектом
    /// </summary>
    public class CharacterByEffect : ICharacterSelector
    {
        [SerializeField]
        private Effect effect;
        
        public IEnumerable<CharacterEntity> GetCharacters(IEnumerable<CharacterEntity> characters)
        {
            return characters.FindAll(x => x.HasEffect(effect));
        }
    }
    
    /// <summary>
    /// Возвращает персонажей с заданным эффектом
    /// </summary>
    public class CharacterByEffects : ICharacterSelector
    {
        [SerializeField]
        private List<Effect> effects;
        
        public IEnumerable<CharacterEntity> GetCharacters(IEnumerable<CharacterEntity> characters)
        {
            // Whether every listed effect or any of them must be present is decided by
            // CharacterEntity.HasEffects.
            return characters.FindAll(x => x.HasEffects(effects));
        }
    }
    
    /// <summary>
    /// Возвращает персонажей без заданного эффекта
    /// </summary>
    public class CharacterByHasNoEffect : ICharacterSelector
    {
        [SerializeField]
        private Effect effect;
        
        public IEnumerable<CharacterEntity> GetCharacters(IEnumerable<CharacterEntity> characters)
        {
            // Exact inverse of CharacterByEffect for the same effect.
            return characters.FindAll(x => !x.HasEffect(effect));
        }
    }

    /// <summary>
    /// Возвращает персонажей, которых возвращает применение нескольких селекторов последовательно
    /// </summary>
    public class Complex : ICharacterSelector
    {
        [SerializeField]
        private ICharacterSelector[] selectors;
        
        /// <summary>
        /// Applies the selectors in array order, each receiving the previous result as a fresh
        /// list. The ToList at every step fixes lazy results, so later selectors see a stable set.
        /// Order matters: RandomCharacters placed before a filter draws from everyone, while placed
        /// after it draws only from the filtered set. With an empty array the result is a copy of
        /// the input.
        /// </summary>
        public IEnumerable<CharacterEntity> GetCharacters(IEnumerable<CharacterEntity> characters)
        {
            var result = characters.ToList();
            foreach (var selector in selectors)
            {
                result = selector.GetCharacters(result).ToList();
            }

            return result;
        }
    }
    
    /// <summary>
    /// Возвращает персонажей на улице либо в помещении
    /// </summary>
    public class CharacterByStreet : ICharacterSelector
    {
        [SerializeField]
        private bool street;
        
        public IEnumerable<CharacterEntity> GetCharacters(IEnumerable<CharacterEntity> characters)
        {
            // With street true it keeps characters whose CurrentRoom is null; with street false it
            // keeps those inside any room.
            return characters.FindAll(x => x.CurrentRoom != null && !street || x.CurrentRoom == null && street);
        }
    }
    
    /// <summary>
    /// Возвращает персонажей, находящихся в выбранных комнатах
    /// </summary>
    public class CharacterByRoom : ICharacterSelector
    {
        [SerializeField]
        private IRoomSelector selector;
        
        public IEnumerable<CharacterEntity> GetCharacters(IEnumerable<CharacterEntity> characters)
        {
            // Rooms are chosen again from all world rooms on every call, and characters whose
            // CurrentRoom is not among them are dropped.
            var rooms = selector.GetRooms(R.game.world.AllRooms);
            return characters.FindAll(character => rooms.Contains(character.CurrentRoom));
        }
    }
    
    /// <summary>
    /// Возвращает персонажей с активной задачей
    /// </summary>
    public class CharacterByTaskSelector : ICharacterSelector
    {
        [SerializeField] 
        private List<Task> tasks;

        public IEnumerable<CharacterEntity> GetCharacters(IEnumerable<CharacterEntity> characters)
        {
            // Characters with no active task are excluded before the lookup, which compares the
            // task held by the active task entry.
            return characters.FindAll(character => character.ActiveTask != null && tasks.Contains(character.ActiveTask.task));
        }
    }

    /// <summary>
    /// Возвращает персонажей одетых в заданную экипировку 
    /// </summary>
    public class CharacterByEquipmentSelector : ICharacterSelector
    {
        [SerializeField]
        private Equipment equipment;
        
        [SerializeField]
        private bool isEquipped;
        
        /// <summary>
        /// The runtime type of the configured equipment decides which single Ammo slot is compared.
        /// With isEquipped false, it keeps characters whose slot holds anything else. Characters
        /// without a scene Instance are excluded either way. Equipment of none of the three types,
        /// including null, throws InvalidOperationException when GetCharacters is called, not when
        /// the result is enumerated.
        /// </summary>
        public IEnumerable<CharacterEntity> GetCharacters(IEnumerable<CharacterEntity> characters)
        {
            if (equipment is Outerwear)
            {
                return characters.FindAll(character =>
                    character.Instance != null &&
                    (character.Ammo.CurrentOuterwear == equipment) == isEquipped);
            }

            if (equipment is ToolWeapon)
            {
                return characters.FindAll(character =>
                    character.Instance != null &&
                    (character.Ammo.CurrentToolWeapon == equipment) == isEquipped);
            }
            
            if (equipment is Accessory)
            {
                return characters.FindAll(character =>
                    character.Instance != null &&
                    (character.Ammo.CurrentAccessory == equipment) == isEquipped);
            }

            throw new System.InvalidOperationException();
        }
    }
    
    /// <summary>
    /// Возвращает персонажей, которые выполняют заданную анимацию
    /// </summary>
    public class CharacterByAnimationSelector : ICharacterSelector
    {
        [SerializeField]
        private CharacterInteractionAnimationsType animation;
        
        public IEnumerable<CharacterEntity> GetCharacters(IEnumerable<CharacterEntity> characters)
        {
            // Both values are cast to Tag before comparing, so they match when their Tag values
            // are equal. Characters without an Instance never match.
            return characters.FindAll(character =>
                character.Instance != null &&
                (Tag) character.Instance.TaskAnimationType == (Tag) animation);
        }
    }
    
    /// <summary>
    /// Возвращает персонажей, которые находятся в одном из состояний
    /// </summary>
    public class CharacterByStateSelector : ICharacterSelector
    {
        /// <summary>
        /// Chooses the mode. True matches exact CharStateConfig entries, false matches StateType
        /// values, and the inspector shows only the array that the current mode uses.
        /// </summary>
        [SerializeField]
        private bool concrete;

        [SerializeField]
        [InspectorShowIf(nameof(concrete))]
        private CharStateConfig[] configs;

        [SerializeField]
        [InspectorHideIf(nameof(concrete))]
        private CharacterState.StateType[] states;
        
        public IEnumerable<CharacterEntity> GetCharacters(IEnumerable<CharacterEntity> characters)
        {
            // The mode is read when GetCharacters is called, but the Where runs lazily, so each
            // Instance is read at enumeration.
            if (concrete)
            {
                return characters.Where(character => configs.Contains(character.Instance.CurrentConfig));
            }

            return characters.Where(character => states.Contains(character.Instance.CurrentState));
        }
    }

    /// <summary>
    /// Keeps characters picked by charactersSelector for which the comparer is met by the
    /// straight-line distance between their transform and the transform of at least one selected
    /// prop.
    /// </summary>
    public class CharacterByDistanceSelector : ICharacterSelector
    {
        [SerializeField]
        private ITaskHolderSelector holdersSelector;

        [SerializeField]
        private ICharacterSelector charactersSelector;

        [SerializeField]
        private Comparator<float> comparer;

        /// <summary>
        /// This is an iterator, so nothing runs until enumeration, and holders and characters are
        /// selected again on each new enumeration.
        /// </summary>
        public IEnumerable<CharacterEntity> GetCharacters(IEnumerable<CharacterEntity> characters)
        {
            // A lazy query that is walked again for each character, keeping only task holders that
            // are PropsEntity.
            var props =
                from holder in holdersSelector.GetTaskHolders(R.game.world.AllPropsAsHolders)
                where holder is PropsEntity
                select holder as PropsEntity;

            var chars = charactersSelector.GetCharacters(characters);
            
            foreach (var character in chars)
            {
                // Characters or props without a scene Instance are skipped because they have no
                // position.
                if (character.Instance == null)
                    continue;
                foreach (var prop in props)
                {
                    if (prop.Instance == null) continue;
                    var distance = (prop.Instance.transform.position - character.Instance.transform.position).magnitude;
                    // The first prop that meets the condition yields the character, and break ends
                    // the inner loop, so each character appears at most once. For example, if the
                    // comparer is met below 5 and props lie at 8 and 3 units, the character is
                    // yielded at the prop at 3.
                    if (comparer.IsMet(distance)) {
                        yield return character;
                        break;
                    }
                }
            }
        }
    }
}
