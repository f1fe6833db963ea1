/*
 * Displays debug text for a fixed list of squad heroes in two Text fields. Update rebuilds a
 * shared StringBuilder every frame with each hero's name, room temperature, stats and active
 * effects with their periodic stat changes. A coroutine started in Start refreshes the second
 * field every updateTime seconds. It shows how much each stat moved since the previous refresh,
 * using per-character snapshots kept in a dictionary. Start must run before either path, since
 * both read the characters list it fills.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Text;
using Balance;
using System;
using System.Linq;
using System.Collections;


public class CharacterStatsUI : MonoBehaviour
{
    [SerializeField]
    Text text;
    [SerializeField]
    Text deltaStatsText;
    [SerializeField]
    float updateTime = 1;
    public List<CharacterEntity> characters;
    
    /// <summary>
    /// Last stat snapshot per character, keyed by stat type name; CalcDeltaStats replaces it on
    /// each call, so deltas are always against the previous refresh.
    /// </summary>
    Dictionary<Character, Dictionary<string, double>> prevCharactersStats = new Dictionary<Character, Dictionary<string, double>>();
    

    /// <summary>
    /// Reused by PrepareInfo each frame; the coroutine builds its own local builder, so the two
    /// outputs don't mix.
    /// </summary>
    StringBuilder builder = new StringBuilder();

    void Start()
    {        
        // ToList copies the squad at startup, so heroes added to or removed from the squad later
        // are not shown.
        characters = (R.game.world.squad.Heroes).ToList();
        StartCoroutine(StatsDelta());
    }

    void Update()
    {
        PrepareInfo();
        text.text = builder.ToString();
    }


    void PrepareInfo()
    {
        // Clearing first keeps each frame's text from piling onto the previous frame's.
        builder.Remove(0, builder.Length);

        foreach (var hero in characters)
        {
            CharacterEntity context = hero;
            builder.Append(hero.Description.name);
            builder.Append(Environment.NewLine);

            builder.Append("EnvironmentTemperature - ");
            if (hero.CurrentRoom != null)
            {
                builder.Append(hero.CurrentRoom.Temperature);
            }
            else
            {
                builder.Append("0");
            }
            builder.Append(Environment.NewLine);
            builder.Append(Environment.NewLine);


            if (B.gameSettings.cheats.ShowAllStats)
            {
                builder.Append(context.stats);
                foreach (var effect in context.Effects)
                {
                    if (effect.effect.periodicAction is ChangeStats)
                    {
                        Balance.StatValue[] changes = (effect.effect.periodicAction as ChangeStats).Changes;
                        foreach (var change in changes)
                        {
                            builder.Append(change.ToString() + "\n");
                        }
                    }
                }
            }
            builder.Append(context.stats);
            foreach (var effect in context.Effects)
            {
                builder.Append(effect.effect.name);
                StatsChanging(effect);
            }

            builder.Append(Environment.NewLine);
        }
    }

    void StatsChanging(EffectInstance effect)
    {
        builder.Append(Environment.NewLine);
        if (effect.effect.periodicAction is Balance.ChangeStats)
        {
            Balance.ChangeStats changeStats = effect.effect.periodicAction as Balance.ChangeStats;
            foreach (var it in changeStats.Changes)
            {
                builder.Append(it.type.name + " ");
                var val = it.GetValue();
                // A zero value prints only the stat name.
                if (val != 0)
                {
                    builder.Append(val);
                }
                builder.Append(Environment.NewLine);
            }
        }
    }


    IEnumerator StatsDelta()
    {
        // Loops until the object is deactivated; the first pass prints names only, because
        // CalcDeltaStats has no earlier snapshot to compare with.
        while (this.gameObject.activeSelf)
        {
            StringBuilder builder = new StringBuilder();
            foreach (var hero in characters)
            {
                var deltaStats = CalcDeltaStats(hero);

                builder.Append(hero.Description.name);
                builder.Append(Environment.NewLine);
                if (hero.AnabiosisEntity != null)
                {
                    builder.Append("Critical health consumption: " + hero.AnabiosisEntity.Consumption.ToString("0.00"));
                    builder.Append(Environment.NewLine);
                }
                foreach (var item in deltaStats.Keys)
                {
                    builder.Append(item + ": " + deltaStats[item].ToString("0.00"));
                    builder.Append(Environment.NewLine);
                }

                builder.Append(Environment.NewLine);
            }

            deltaStatsText.text = string.Empty;
            deltaStatsText.text = builder.ToString();

            yield return new WaitForSeconds(updateTime);
        }
    }


    Dictionary<string, double> CalcDeltaStats(CharacterEntity context)
    {
        Dictionary<string, double> deltaStats = new Dictionary<string, double>();
        Dictionary<string, double> currInstStat = new Dictionary<string, double>();

        foreach (var item in context.stats.Values)
        {
            currInstStat.Add(item.type.name, item.value);
        }
        Dictionary<string, double> prevInstStat;
        // A missing entry leaves prevInstStat null, so this call returns an empty delta while
        // still storing the new snapshot.
        prevCharactersStats.TryGetValue(context.Instance, out prevInstStat);

        if (prevInstStat != null)
        {
            foreach (var item in context.stats.Values)
            {
                // Every current stat name must exist in the previous snapshot, or the indexer
                // throws. Example: health 80 at the last refresh and 75 now gives a delta of -5.
                double prev = prevInstStat[item.type.name];
                double curr = currInstStat[item.type.name];

                deltaStats.Add(item.type.name, curr - prev);
            }
        }

        if (prevCharactersStats.ContainsKey(context.Instance))
        {
            prevCharactersStats[context.Instance] = currInstStat;
        }
        else
        {
            prevCharactersStats.Add(context.Instance, currInstStat);
        }

        return deltaStats;
    }
}
