/*
 * Pairs a state-using props entity with a second one whose states follow it. CreatePair finds the
 * table entry for the master's props, reuses or creates a slave through StatesSynchronizer, and
 * sets the synchronizer's active flag. MapState translates a state name between the two sides of
 * an entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PropsAndStatesTable : global::Balance.BalanceObject<PropsAndStatesTable>
{

    [SerializeField]
    PropsAndStates[] propsAndStates;

    public void CreatePair(StatePropEntity master, bool leftToRight)
    {
        // SingleOrDefault throws if two entries claim the same master props; no match means no
        // pairing.
        PropsAndStates prAndSt = propsAndStates.SingleOrDefault(pAs => pAs.IsSuitable(master.Props));
        if (prAndSt == null)
        {
            return;
        }

        StatePropEntity slave = null;
        StatesSynchronizer sync = master.Synchronizers.SingleOrDefault(s => s.Asset == prAndSt);

        if (sync != null)
        {
            slave = sync.Slave;
        }
        else if(leftToRight)
        {
            // Reached only when leftToRight is set and no synchronizer exists; otherwise a master
            // without one is left unpaired.
            var props = prAndSt.PropsPair.Value;
            slave = (StatePropEntity)PropsEntity.CreateAndAttach(props, master);
            sync = StatesSynchronizer.Synchronize(master, slave, prAndSt);
        }

        if (sync != null)
        {
            // The flag is the inverse of leftToRight, so a newly created pair starts inactive.
            sync.SetActive(!leftToRight);
        }
    }

    [Serializable]
    public class PropsAndStates
    {
        [SerializeField]
        KeyValuePair<global::Balance.CommonProps, global::Balance.CommonProps> propsPair;

        [SerializeField]
        StatesTable states;

        public KeyValuePair<global::Balance.CommonProps, global::Balance.CommonProps> PropsPair
        {
            get
            {
                return propsPair;
            }
            set
            {
                // Each side must be null or use states; otherwise an error is logged and the
                // previous pair is kept.
                if (value.Key == null || value.Key.UseStates)
                {
                    if (value.Value == null || value.Value.UseStates)
                    {
                        propsPair = value;
                        return;
                    }
                }
                LogModule<LogModuleConfigs.Global>.e("Props with states only is suitable!", new object[0]);
            }
        }

        public bool IsSuitable(global::Balance.CommonProps props)
        {
            return PropsPair.Key == props;
        }

        public string MapState(global::Balance.CommonProps props, string from)
        {
            if (states.AsIs)
            {
                return from;
            }
            bool key = PropsPair.Key == props;
            string result = states.MapState(from, key);
            // An unchanged name is logged as a failed mapping, including the case of a table row
            // that maps a state to itself.
            if (result == from)
            {
                string arg = (!key) ? PropsPair.Value.name : PropsPair.Key.name;
                string arg2 = (!key) ? PropsPair.Key.name : PropsPair.Value.name;
                LogModule<LogModuleConfigs.Global>.e("State {0} doesn't map from {1} to {2}! Used as is.", new object[]
                {
                    from,
                    arg,
                    arg2
                });
            }
            return result;
        }
    }

}
