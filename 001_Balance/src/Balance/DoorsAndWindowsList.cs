/*
 * Balance lists of doors and windows, plus per-prop overrides of the state a generated prop starts
 * in. OverrideStateFor finds the override entry for a prop and picks a state name. It favours
 * states generated less often than their configured share and counts each pick on the state
 * itself.
 */
using System;
using System.Collections.Generic;
using Balance;
using FullInspector;
using UnityEngine;
using System.Linq;
namespace Balance
{
	public class DoorsAndWindowsList : BalanceObject<DoorsAndWindowsList>
    {
        public List<DoorProps> OutsideDoors { get; private set; }
        public List<DoorProps> InsideDoors { get; private set; }
        public List<WindowProps> Windows { get; private set; }

        public List<OverridePropsProbaility> OverrideProbability { get; private set; }

        public class OverrideStateProbability : IProbability
        {
            public string stateName;
            public float probability;
            /// <summary>
            /// Runtime pick counter, not serialized; it accumulates across every OverrideStateFor
            /// call on this object.
            /// </summary>
            [NonSerialized]
            public int numGenerated = 0;

            public float Probability { get { return this.probability; } }
        }

        public class OverridePropsProbaility
        {
            public CommonProps props;
            public CommonProps[] propses;

            public List<OverrideStateProbability> states;

            /// <summary>
            /// Syncs states with the single props' state names. It adds missing names with
            /// probability 0, keeps existing entries and their values, and removes names the prop
            /// no longer has.
            /// </summary>
            [InspectorButton]
            void CopyStates()
            {
                if (this.props == null)
                    return;
                if (this.states == null)
                    this.states = new List<OverrideStateProbability> ();

                foreach (var ps in this.props.states)
                {
                    if (states.Any(s => s.stateName == ps.Name))
                        continue;
                    var s = new OverrideStateProbability();
                    s.stateName = ps.Name;
                    this.states.Add(s);
                }

                this.states.RemoveAll(s => !this.props.states.Any(ps => ps.Name == s.stateName));
            }

        }

        public string OverrideStateFor(CommonProps props, System.Random rnd)
        {
            if (this.OverrideProbability == null)
                return String.Empty;
            var o = this.OverrideProbability.Find(
                i => (i.props != null && i.props == props) ||
                     (i.propses != null && i.propses.Contains(props)));
            if (o == null)
                return string.Empty;

            // Zero totals are replaced by 1 to avoid dividing by zero on the first pick or when
            // all probabilities are 0.
            float numTotal = o.states.Sum(s => s.numGenerated);
            if (numTotal == 0)
                numTotal = 1;
            float sumProb = o.states.Sum(s => s.probability);
            if (sumProb == 0)
                sumProb = 1;

            OverrideStateProbability selectedState = null;
            // Keeps states that are below their target share. Example: A at 0.75 and B at 0.25
            // with counts 3 and 0 leave only B. After B is picked, counts 3 and 1 match the shares
            // exactly, so the choice falls back to all states.
            var distribution = o.states.Where(s => s.probability / sumProb > s.numGenerated / numTotal).ToList();
            if (distribution.Any())
                selectedState = distribution.RandomChoiceProbability(rnd);
            else
                selectedState = o.states.RandomChoiceProbability(rnd);
            selectedState.numGenerated++;
            return selectedState.stateName;
        }

    }
}
