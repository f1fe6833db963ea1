/*
 * Builds conditions that compare three-part versions with configured major, feature and bugfix
 * thresholds. One checks whether the version from B.worldGeneration.Editor is strictly newer; the
 * other checks whether the loaded save is strictly older. Both read the version anew on each IsMet
 * call.
 */
using System;
using UnityEngine;

namespace Balance
{
    public class VersionGreaterCondition : IConditionGetter
    {
        public int major;

        public int feature;

        public int bugfix;

        public ConditionInstance Create(IGameSessionEnvironment env)
        {
            return new VersionConditionInstance(env, major, feature, bugfix);
        }

        [Serializable]
        private class VersionConditionInstance : ConditionInstance, IUpdateTimeAction
        {
            /// <summary>
            /// These copies of the thresholds are what IsMet compares against; Create is the only
            /// reader of the getter's public fields.
            /// </summary>
            private int major;

            private int feature;

            private int bugfix;

            public VersionConditionInstance(IGameSessionEnvironment env, int major, int feature, int bugfix) : base(env)
            {
                this.major = major;
                this.feature = feature;
                this.bugfix = bugfix;
            }

            /// <summary>
            /// A build exactly at the threshold fails: after major and feature tie, the final
            /// bugfix comparison is strict.
            /// </summary>
            public override bool IsMet
            {
                get
                {
                    var version = B.worldGeneration.Editor;
                    // Fields are compared in order major, feature, bugfix: with 1.0.5 as the
                    // threshold, build 0.9.6 does not pass because 0 < 1.
                    return version.versionMajor != major ? version.versionMajor > major
                        : version.versionFeature != feature ? version.versionFeature > feature
                        : version.versionBugfix > bugfix;
                }
            }
        }
    }

    /// <summary>
    /// Names the threshold the save is compared against; the comparison runs in the reverse
    /// direction to VersionGreaterCondition.
    /// </summary>
    public class SaveVersionCondition : IConditionGetter
    {
        public int major;

        public int feature;

        public int bugfix;

        public ConditionInstance Create(IGameSessionEnvironment env)
        {
            return new SaveVersionConditionInstance(env, major, feature, bugfix);
        }

        [Serializable]
        private class SaveVersionConditionInstance : ConditionInstance, IUpdateTimeAction
        {
            private int major;

            private int feature;

            private int bugfix;

            public SaveVersionConditionInstance(IGameSessionEnvironment env, int major, int feature, int bugfix) : base(env)
            {
                this.major = major;
                this.feature = feature;
                this.bugfix = bugfix;
            }

            /// <summary>
            /// A save exactly at the threshold fails too, since the final bugfix step is strict.
            /// </summary>
            public override bool IsMet
            {
                get
                {
                    // A game that was not loaded from a save has no save version, so the condition
                    // stays unmet.
                    if (R.game.Dungeon.wasLoadedFromSave == null)
                    {
                        return false;
                    }

                    var version = R.game.Dungeon.wasLoadedFromSave;
                    // Meant to find saves from before the given version, comparing major, then
                    // feature, then bugfix: with 2.0.0 as the threshold, a save at 1.5.0 passes
                    // because 2 > 1.
                    return major != version.versionMajor ? major > version.versionMajor
                        : feature != version.versionFeature ? feature > version.versionFeature
                        : bugfix > version.versionBugfix;
                }
            }
        }
    }
}
