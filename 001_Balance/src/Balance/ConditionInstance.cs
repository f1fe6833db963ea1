/*
 * Defines the runtime side of conditions: each instance keeps the session environment and exposes
 * IsMet. SetEnv swaps the environment and then calls LoadState, so subclasses can rebuild fields
 * that are not serialized. The two numeric bases differ in how IsMet reads a stored amount.
 */
using UnityEngine;

namespace Balance
{
    public abstract class ConditionInstance : IProgressAction
    {
        protected IGameSessionEnvironment env;

        public abstract bool IsMet { get; }

        public ConditionInstance(IGameSessionEnvironment env)
        {
            this.env = env;
        }

        public void SetEnv(IGameSessionEnvironment env)
        {
            this.env = env;
            LoadState();
        }

        protected virtual void LoadState()
        {
        }

        public virtual void OnUpdateState()
        {
        }
    }

    public abstract class NumericalConditionInstance : ConditionInstance
    {
        [SerializeField]
        private Comparator<int> comparator;

        [SerializeField]
        protected int currentAmount;

        protected abstract int requiredAmount { get; }

        public NumericalConditionInstance(IGameSessionEnvironment env, Comparator<int> comparator = null) : base(env)
        {
            this.comparator = comparator;
        }

        public override bool IsMet
        {
            get
            {
                // Without a comparator, the amount is compared against requiredAmount inclusively:
                // required 5 and current 5 is met.
                return comparator != null ? comparator.IsMet(currentAmount) : currentAmount >= requiredAmount;
            }
        }
    }

    public abstract class CompareConditionInstance : ConditionInstance
    {
        [SerializeField]
        private int _currentAmount;

        [SerializeField]
        private bool isSet;

        [SerializeField]
        private Comparator<int> condition;

        public CompareConditionInstance(IGameSessionEnvironment env, Comparator<int> condition) : base(env)
        {
            this.condition = condition;
        }

        /// <summary>
        /// Any assignment, including 0, marks the amount as set.
        /// </summary>
        protected int currentAmount
        {
            get { return _currentAmount; }
            set
            {
                isSet = true;
                _currentAmount = value;
            }
        }

        public override bool IsMet
        {
            get
            {
                // Stays false until currentAmount is first assigned, even when the comparator
                // would accept the default 0, such as Equal 0.
                return isSet && condition.IsMet(currentAmount);
            }
        }
    }
}
