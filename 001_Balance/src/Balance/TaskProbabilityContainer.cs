/*
 * Generates tasks for a holder from a probability table and remembers what has already dropped.
 * The table filters its entries in two stages: first its shared drop selectors, then each entry's
 * own custom selector, both reading the container's dropped history. The entries that survive go
 * to an ObjectGenerator along with oneTimeCount. Each batch is appended to the history, so repeat
 * and count limits tighten on later calls. IsMet gates the whole table on generation rules and is
 * separate from this per-entry filtering.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Balance
{
    public class TaskProbabilityContainer
    {
        [SerializeField]
        private TaskProbabilityTable table;

        /// <summary>
        /// History that every selector reads; it grows with each batch and nothing here clears it.
        /// </summary>
        [SerializeField]
        private List<Task> dropped = new List<Task>();

        /// <summary>
        /// Private, so code outside the class can only create a container that is bound to a table.
        /// </summary>
        private TaskProbabilityContainer() { }
        
        public TaskProbabilityContainer(TaskProbabilityTable table)
        {
            this.table = table;
        }

        public bool IsMet(ITaskHolder context) {
            return table.IsMet(context);
        }

        public List<Task> GetTasks(ITaskHolder holder) {
            var r = new ObjectGenerator<Task>(table.GetProbabilities(holder, dropped), table.oneTimeCount, false);
            var newTasks = r.GenerateItems();
            // The history is updated only after generation. Selectors in this call therefore see
            // earlier drops, not items picked in this same batch.
            if (newTasks.Count != 0)
                dropped.AddRange(newTasks);
            return newTasks;
        }

        /// <summary>
        /// Returns the dropped task names, each on a new line after two tabs; an empty history
        /// gives an empty string.
        /// </summary>
        public string PrintInfo() {
            string drop = string.Empty;
            foreach (var item in dropped)
            {
                drop += "\n\t\t" + item.name;
            }
            return drop;
        }
    }

    public class TaskProbabilityTable : ProbabilityTable<Task> {
        [SerializeField]
        private TaskGeneration.ITaskGenerationRule[] rules;

        [SerializeField]
        private ITaskDropProbabilitySelector[] dropSelectors;

        /// <summary>
        /// Number of items passed to the generator per call; only this class can set it.
        /// </summary>
        public int oneTimeCount { get; private set; }

        public IEnumerable<ObjectProbability<Task>> GetProbabilities(ITaskHolder holder, List<Task> dropped) {
            var ps = GetProbabilities();
            // First stage: an entry is kept only if every shared drop selector accepts it. A null
            // or empty selector array skips this stage.
            if (dropSelectors != null && dropSelectors.Length > 0)
                ps = ps.Where(ip => {
                    for (int i = 0; i < dropSelectors.Length; i++)
                        if(!dropSelectors[i].IsMet(ip, holder, dropped))
                            return false;
                    return true;
                });
            // Second stage: each surviving entry, treated as a TaskProbability, applies its own
            // custom selector.
            return ps.FindAll(x => (x as TaskProbability).IsMet(holder, dropped));
        }

        public bool IsMet(ITaskHolder context) {
            // Every generation rule must accept the context; the first refusal returns false.
            foreach (var rule in rules) {
                if (!rule.IsMet(context)) {
                    return false;
                }
            }
            return true;
        }
    }

    public class TaskProbability : ObjectProbability<Task> {
        [SerializeField]
        private ITaskDropProbabilitySelector customSelector;

        /// <summary>
        /// With no custom selector the entry always passes; otherwise it hands itself to the
        /// selector as the candidate.
        /// </summary>
        public bool IsMet(ITaskHolder context, List<Task> dropped) {
            if (customSelector == null)
                return true;

            return customSelector.IsMet(this, context, dropped);
        }
    }
}
