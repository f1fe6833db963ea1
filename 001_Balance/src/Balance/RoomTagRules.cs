/*
 * Pairs a room tag template with generation rules for choosing rooms by probability. The
 * probability is the template's own, and IsMet passes only when every rule accepts the template
 * for the given base, building and shape.
 */
using FullInspector;
using System.Collections.Generic;
using UnityEngine;
using Balance.RoomGenerationRules;

namespace Balance
{
    public class RoomTagRules : IProbability
    {
        public RoomTagTemplate template;
        [SerializeField] private List<IRoomGenerationRule> rules;

        public float Probability
        {
            get { return template.probability; }
        }

        public virtual bool IsMet(ArcticBaseEntity arcticBase, BuildingEntity building, RoomShape shape)
        {
            // An empty rule list passes, and the first rule that fails ends the check.
            foreach (var rule in rules)
                if (!rule.IsMet(template, arcticBase, building, shape))
                    return false;
            return true;
        }

        public AreaHint areaHint = AreaHint.Mid;

        public enum AreaHint
        {
            Min,
            Mid,
            Max,
            Rnd
        }
    }
}
