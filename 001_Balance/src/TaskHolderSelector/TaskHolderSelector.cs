/*
 * Implements ITaskHolderSelector rules, each mapping a sequence of task holders to a new sequence.
 * Some filter their input by zone, room tag, state, type or active task, while others ignore the
 * input and read from the world, such as props, zone blockers and entrances, or squad members.
 * Complex and TaskHolderFilter chain selectors so that each one's output feeds the next. Most
 * results are lazy iterators or Where queries, so they read the input and world state when
 * enumerated, not when GetTaskHolders is called.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using FullInspector;
using UniLinq;
using Balance;

namespace TaskHolderSelector {

    public class AllTaskHolders : ITaskHolderSelector {
        /// <summary>
        /// Returns the input unchanged, one element at a time.
        /// </summary>
        public IEnumerable<ITaskHolder> GetTaskHolders(IEnumerable<ITaskHolder> taskHolders) {
            foreach (var holder in taskHolders) {
                yield return holder;
            }
        }
    }

    public class CurrentZoneTaskHolders : ITaskHolderSelector {
        public IEnumerable<ITaskHolder> GetTaskHolders(IEnumerable<ITaskHolder> taskHolders) {
            // Keeps holders whose room's building zone matches the current zone's Shape.
            return taskHolders.Where(th => th.room.Building.Shape.zone == R.game.world.CurrentZone.Shape);
        }
    }
 
    public class FurnitureTags : ITaskHolderSelector {
        [SerializeField]
        private FurnitureTag[] tags;

        public IEnumerable<ITaskHolder> GetTaskHolders(IEnumerable<ITaskHolder> taskHolders) {
            LogModule<LogModuleConfigs.Global>.e("Not implemented FurnitureTags");
            yield break;
        }
    }

    public class RoomTags : ITaskHolderSelector {
        [SerializeField]
        private RoomTag[] tags;

        /// <summary>
        /// An empty tags array yields nothing.
        /// </summary>
        public IEnumerable<ITaskHolder> GetTaskHolders(IEnumerable<ITaskHolder> taskHolders) {
            foreach (var th in taskHolders)
                if (tags.Contains(th.room.Tag))
                    yield return th;
        }
    }

    public class Complex : ITaskHolderSelector {
        [SerializeField]
        private ITaskHolderSelector[] selectors;

        /// <summary>
        /// Selectors run in array order, and an empty array returns the input as is. The order
        /// matters because selectors that read from the world discard what came before them.
        /// </summary>
        public IEnumerable<ITaskHolder> GetTaskHolders(IEnumerable<ITaskHolder> taskHolders) {
            var result = taskHolders;
            foreach (var selector in selectors) {
                result = selector.GetTaskHolders(result);
            }
            return result;
        }
    }

    public class CurrentPropSelector : ITaskHolderSelector {
        [SerializeField]
        private List<CommonProps> props;
        [SerializeField]
        private bool inCameraFrame = false;

        /// <summary>
        /// Ignores the input. ToList runs the world query right away, so the result is a snapshot
        /// taken at call time.
        /// </summary>
        public IEnumerable<ITaskHolder> GetTaskHolders(IEnumerable<ITaskHolder> taskHolders) {
            IEnumerable<PropsEntity> entities;
            if (inCameraFrame) {
                var found = R.game.world.FindPropsEntities(props, CameraFrameCondition);
                entities = found;
            } else {
                entities = R.game.world.FindPropsEntities(props);
            }
            return entities.ToList().ConvertAll(
                (entity) => (entity as ITaskHolder)
                );
        }

        /// <summary>
        /// Passed to FindPropsEntities as a filter on each prop.
        /// </summary>
        private bool CameraFrameCondition(IProps prop) {
            if (!inCameraFrame) {
                return true;
            }
            var viewportPoint = UnityEngine.Camera.main.WorldToViewportPoint(prop.transform.position);
            // Viewport coordinates run 0 to 1 on both axes, so this rect is the whole screen;
            // points behind the camera (z <= 0) are rejected.
            var rect = new Rect(0, 0, 1, 1); // both values width and height normalized on screen size
            return viewportPoint.z > 0 && rect.Contains(viewportPoint);
        }
    }

    public class StatePropSelector : ITaskHolderSelector {
        [SerializeField]
        private string[] states;

        /// <summary>
        /// Only StatePropEntity holders whose current state name appears in states are kept.
        /// </summary>
        public IEnumerable<ITaskHolder> GetTaskHolders(IEnumerable<ITaskHolder> taskHolders) {
            return taskHolders.FindAll(holder => holder is StatePropEntity && states.Contains((holder as StatePropEntity).CurrentState.Name));
        }
    }

    public class PropsByActiveTask : ITaskHolderSelector {
        [SerializeField]
        private bool any = false;

        [SerializeField, InspectorHideIf("any")]
        private Task[] tasks;


        /// <summary>
        /// Holders without a Locator are skipped. With any set, holders with any active task pass.
        /// Otherwise an empty tasks array selects holders with no active task, and a non-empty one
        /// selects holders whose active task is listed. For example, an idle holder passes only
        /// when any is false and tasks is empty.
        /// </summary>
        public IEnumerable<ITaskHolder> GetTaskHolders(IEnumerable<ITaskHolder> taskHolders) {
            foreach (var holder in taskHolders) {
                if (holder.Locator == null) {
                    continue;
                }

                var suitable = false;
                if (holder.Locator.ActiveTask == null) {
                    suitable = !any && tasks.Length == 0;
                } else {
                    suitable = any || tasks.Contains(holder.Locator.ActiveTask);
                }

                if (suitable) {
                    yield return holder;
                }
            }
        }
    }

    public class TaskHolderFilter : ITaskHolderSelector {
        [SerializeField]
        private ITaskHolderSelector[] filters;

        /// <summary>
        /// Chains filters in the same way as Complex.
        /// </summary>
        public IEnumerable<ITaskHolder> GetTaskHolders(IEnumerable<ITaskHolder> taskHolders) {
            var result = taskHolders;
            foreach (var filter in filters) {
                result = filter.GetTaskHolders(result);
            }
            return result;
        }
    }

    public class DoorsSelector : ITaskHolderSelector {
        public IEnumerable<ITaskHolder> GetTaskHolders(IEnumerable<ITaskHolder> taskHolders) {
            return taskHolders.Where(h => h is DoorEntity);
        }
    }

    public class GeneratorsSelector : ITaskHolderSelector {
        public IEnumerable<ITaskHolder> GetTaskHolders(IEnumerable<ITaskHolder> taskHolders) {
            return taskHolders.Where(h => h is GeneratorEntity);
        }
    }

    public class FurnaceSelector : ITaskHolderSelector {
        public IEnumerable<ITaskHolder> GetTaskHolders(IEnumerable<ITaskHolder> taskHolders) {
            return taskHolders.Where(h => h is FurnaceEntity);
        }
    }

    public class Bridge_TaskHolderSelector_PropsByPropsFilter : ITaskHolderSelector {
        public ITaskHolderSelector sourceSelector;

        public PropsByPropsSelector selector;

        public IEnumerable<ITaskHolder> GetTaskHolders(IEnumerable<ITaskHolder> taskHolders) {
            
            // Runs the source selector on the input, keeps the PropsEntity results and expands
            // each through selector.SelectBy. SelectMany does not remove duplicates, so props
            // reached from two sources appear twice.
            var sources = sourceSelector.GetTaskHolders(taskHolders).Where(th => th is PropsEntity).Select(pe => (pe as PropsEntity));

            var props = sources.SelectMany(src => selector.SelectBy(src));
            return props.Select(s => s as ITaskHolder);
        }
    }

    public class CurrentZoneBlockers : ITaskHolderSelector {
        public IEnumerable<ITaskHolder> GetTaskHolders(IEnumerable<ITaskHolder> taskHolders) {
            // Ignores the input and returns the current zone's blockers, read when enumerated.
            return R.game.world.CurrentZone.Blockers.Select(b => b as ITaskHolder);
        }
    }

    public class CurrentZoneEntrances : ITaskHolderSelector {
        public IEnumerable<ITaskHolder> GetTaskHolders(IEnumerable<ITaskHolder> taskHolders) {
            return R.game.world.CurrentZone.Entrances.Select(b => b as ITaskHolder);
        }
    }

    public class HeroesAsHolderSelector : ITaskHolderSelector {
        [SerializeField]
        private bool concreteCharacters;
        [SerializeField, InspectorHideIf("concreteCharacters")]
        private bool includeAnomalies;
        [SerializeField]
        private ICharacterSelector selector;

        public IEnumerable<ITaskHolder> GetTaskHolders(IEnumerable<ITaskHolder> taskHolders) {
            IEnumerable<CharacterEntity> heroes;

            // concreteCharacters takes characters from the input; otherwise it uses the squad's
            // characters or only its heroes. In both cases the selector narrows the set, and
            // OfType drops any result that is not a task holder.
            if (concreteCharacters) {
                heroes = taskHolders.OfType<CharacterEntity>();
            } else {
                heroes = includeAnomalies ? R.game.world.squad.Characters : R.game.world.squad.Heroes;
            }

            return selector.GetCharacters(heroes).OfType<ITaskHolder>();
        }
    }

    public class CarriedHolderSelector : ITaskHolderSelector {

        [SerializeField]
        private ICharacterSelector selector;

        // "don't hasCarried" mode
        [SerializeField]
        private bool not;

        public IEnumerable<ITaskHolder> GetTaskHolders(IEnumerable<ITaskHolder> taskHolders) {
            var heroes = selector.GetCharacters(R.game.world.squad.Heroes);
            // In not mode it keeps input holders carried by none of the selected heroes, which
            // keeps every holder when no hero is selected. Otherwise it returns each selected
            // hero's carried holder, provided that holder is in the input.
            if (not) {
                return taskHolders.Where((h) => heroes.All((hero) => hero.Instance.Carried == null || hero.Instance.Carried.Holder != h));
            } else {
                return heroes.Where(hero => hero.Instance.Carried != null && taskHolders.Contains(hero.Instance.Carried.Holder)).Select(hero => hero.Instance.Carried.Holder);
            }
        }
    }
}
