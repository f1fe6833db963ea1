// Stand-in for Unity's animation API: Animator (with AnimatorStateInfo, AnimatorClipInfo,
// AnimatorControllerParameter), RuntimeAnimatorController, AnimatorOverrideController,
// AnimationClip, AnimationClipPair, the legacy Animation/AnimationState, StateMachineBehaviour.
// A controller's states are those its file lists (see Animator); an Animator keeps the parameters
// it is given and the state last played; nothing moves a model.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9,
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2,
    }

    public class AnimationClip : Object
    {
        /// <summary>Seconds; an imported clip's duration (set by whoever makes the clip here).</summary>
        public float length { get; set; }
    }

    public class AnimationClipPair
    {
        public AnimationClip originalClip;
        public AnimationClip overrideClip;
    }

    public class RuntimeAnimatorController : Object
    {
        /// <summary>The JSON array of the controller's states, as its file gives it, or null.</summary>
        internal string statesJson;

        /// <summary>The controller whose states this one plays.</summary>
        internal virtual RuntimeAnimatorController Graph
        {
            get { return this; }
        }

        /// <summary>The clip a state of this name plays, or null.</summary>
        internal virtual AnimationClip ClipOf(string stateName)
        {
            return null;
        }
    }

    /// <summary>A controller whose clips are replaced by others, by the original clip's name.</summary>
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly List<AnimationClipPair> pairs = new List<AnimationClipPair>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public AnimationClipPair[] clips
        {
            get { return pairs.Select(p => new AnimationClipPair { originalClip = p.originalClip, overrideClip = p.overrideClip }).ToArray(); }
        }

        public AnimationClip this[string name]
        {
            get
            {
                AnimationClipPair pair = Pair(name);
                return pair == null ? null : pair.overrideClip ?? pair.originalClip;
            }
            set
            {
                AnimationClipPair pair = Pair(name);
                if (pair == null)
                    pairs.Add(pair = new AnimationClipPair { originalClip = new AnimationClip { name = name } });
                pair.overrideClip = value;
            }
        }

        internal override AnimationClip ClipOf(string stateName)
        {
            return this[stateName] ?? runtimeAnimatorController?.ClipOf(stateName);
        }

        /// <summary>An override replaces clips only: it plays its base controller's states.</summary>
        internal override RuntimeAnimatorController Graph
        {
            get { return runtimeAnimatorController != null ? runtimeAnimatorController.Graph : this; }
        }

        private AnimationClipPair Pair(string name)
        {
            return pairs.Find(p => p.originalClip != null && p.originalClip.name == name);
        }
    }

    public class AnimatorControllerParameter
    {
        public string name { get; internal set; }

        public AnimatorControllerParameterType type { get; internal set; }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }

        public float weight { get; internal set; }
    }

    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }

        public int shortNameHash { get; internal set; }

        /// <summary>Whole part: loops (or plays) completed; fraction: progress through the state.</summary>
        public float normalizedTime { get; internal set; }

        public float length { get; internal set; }

        public bool loop { get; internal set; }

        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == shortNameHash || hash == fullPathHash;
        }
    }

    /// <summary>
    /// Keeps its parameters (the parameter list is those set so far) and the state last played by
    /// Play/CrossFade. Before any play it is in the controller's default state, which loops; a
    /// played state plays once. A state lasts its clip's length in the controller (an override
    /// controller's clip of the state's name), or one second when it has none. There are no
    /// layers beyond the base layer, and transitions take no time.
    /// The controller's file may list its states of the base layer:
    ///   "states": [ { "name": "Idle", "behaviours": [ { "$type": "SomeStateBehaviour", field: value } ],
    ///                 "when": { "parameter": value, ... } }, ... ]
    /// Each Animator holds its own copies of the behaviours. In the animation update of each frame
    /// (after Update's coroutines, before LateUpdate) an active Animator with a controller enters
    /// the first listed state (its default) at first, then a state played by Play/CrossFade, or else
    /// the first other state with a "when" whose parameters all have those values (a bool counts
    /// as 1 or 0, a set trigger as 1; the triggers it names are reset on entering it); entering
    /// calls OnStateExit on the old state's behaviours and OnStateEnter on the new one's; then the
    /// current state's behaviours hear OnStateUpdate. Giving it another controller with the same
    /// base controller (an override) keeps its states and the state it is in.
    /// </summary>
    public class Animator : Behaviour
    {
        private static readonly Dictionary<int, string> names = new Dictionary<int, string>();

        private readonly Dictionary<string, AnimatorControllerParameter> parameterInfo = new Dictionary<string, AnimatorControllerParameter>();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        private RuntimeAnimatorController controller;
        private int stateHash;
        private bool statePlayed;
        private float stateElapsed;
        private float sampledAt = Time.time;
        private float stateSpeed = 1f;
        private static readonly List<Animator> live = new List<Animator>();
        private RuntimeAnimatorController graph;
        private readonly List<GraphState> states = new List<GraphState>();
        private GraphState current;
        private GraphState played;

        private class GraphState
        {
            public string name;
            public StateMachineBehaviour[] behaviours;
            public Dictionary<string, float> when;
        }

        public bool applyRootMotion { get; set; }

        public AnimatorCullingMode cullingMode { get; set; }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return controller; }
            set
            {
                controller = value;
                statePlayed = false;
                stateHash = 0;
                Restart(0f);
                if (value == null || value.Graph != graph)
                    ReadStates(value == null ? null : value.Graph);
            }
        }

        public bool isInitialized
        {
            get { return controller != null && gameObject.activeInHierarchy; }
        }

        public float speed
        {
            get { return stateSpeed; }
            set
            {
                Sample();
                stateSpeed = value;
            }
        }

        public AnimatorControllerParameter[] parameters
        {
            get { return parameterInfo.Values.ToArray(); }
        }

        public int layerCount
        {
            get { return 1; }
        }

        /// <summary>CRC-32 of the name, as the state and parameter hashes are.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            int hash = (int)~crc;
            names[hash] = name;
            return hash;
        }

        public void SetBool(string name, bool value)
        {
            Set(name, AnimatorControllerParameterType.Bool, value);
        }

        /// <summary>By the parameter's hash, as StringToHash gave it.</summary>
        public void SetBool(int id, bool value)
        {
            SetBool(names.TryGetValue(id, out string name) ? name : id.ToString(), value);
        }

        public bool GetBool(string name)
        {
            return values.TryGetValue(name, out object value) && value is bool b && b;
        }

        public void SetFloat(string name, float value)
        {
            Set(name, AnimatorControllerParameterType.Float, value);
        }

        public float GetFloat(string name)
        {
            return values.TryGetValue(name, out object value) && value is float f ? f : 0f;
        }

        public void SetInteger(string name, int value)
        {
            Set(name, AnimatorControllerParameterType.Int, value);
        }

        public int GetInteger(string name)
        {
            return values.TryGetValue(name, out object value) && value is int i ? i : 0;
        }

        /// <summary>A trigger stays set until reset: there are no transitions to consume it.</summary>
        public void SetTrigger(string name)
        {
            Set(name, AnimatorControllerParameterType.Trigger, true);
        }

        public int GetLayerIndex(string layerName)
        {
            return layerName == "Base Layer" ? 0 : -1;
        }

        public float GetLayerWeight(int layerIndex)
        {
            return layerWeights.TryGetValue(layerIndex, out float weight) ? weight : (layerIndex == 0 ? 1f : 0f);
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            layerWeights[layerIndex] = weight;
        }

        public bool IsInTransition(int layerIndex)
        {
            return false;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            played = states.Find(s => StringToHash(s.name) == stateNameHash) ?? played;
            stateHash = stateNameHash;
            statePlayed = true;
            Restart(float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * StateLength());
        }

        /// <summary>Plays the state at once: there is no blending here.</summary>
        public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(stateName, layer, normalizedTime);
        }

        /// <summary>Advances the current state by deltaTime (scaled by speed) now.</summary>
        public void Update(float deltaTime)
        {
            Sample();
            stateElapsed += deltaTime * stateSpeed;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Sample();
            float length = StateLength();
            return new AnimatorStateInfo
            {
                fullPathHash = stateHash,
                shortNameHash = stateHash,
                normalizedTime = stateElapsed / length,
                length = length,
                loop = !statePlayed,
            };
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            AnimationClip clip = StateClip();
            return clip == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { clip = clip, weight = 1f } };
        }

        /// <summary>Empty: there is no transition here (see IsInTransition), so no next state.</summary>
        public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex)
        {
            return new AnimatorClipInfo[0];
        }

        /// <summary>The first behaviour of that type on any of the controller's states.</summary>
        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            return GetBehaviours<T>().FirstOrDefault();
        }

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour
        {
            return states.SelectMany(s => s.behaviours).OfType<T>().ToArray();
        }

        /// <summary>The animation update of a frame (EngineHost.Frame): see the class comment.</summary>
        internal static void UpdateAll()
        {
            live.RemoveAll(animator => animator == null);
            foreach (Animator animator in live.ToArray())
                if (animator != null && animator.isActiveAndEnabled && animator.controller != null && animator.states.Count > 0)
                    animator.Step();
        }

        private void Step()
        {
            GraphState next = current == null ? states[0] : played ?? states.Find(s => s != current && s.when.Count > 0 && s.when.All(c => Value(c.Key) == c.Value));
            played = null;
            if (next != null)
            {
                foreach (string name in next.when.Keys.Where(name => parameterInfo.TryGetValue(name, out AnimatorControllerParameter p) && p.type == AnimatorControllerParameterType.Trigger))
                    values[name] = false;
                GraphState old = current;
                current = next;
                stateHash = StringToHash(next.name);
                statePlayed = next != states[0];
                Restart(0f);
                if (old != null)
                    foreach (StateMachineBehaviour behaviour in old.behaviours)
                        behaviour.OnStateExit(this, GetCurrentAnimatorStateInfo(0), 0);
                foreach (StateMachineBehaviour behaviour in next.behaviours)
                    behaviour.OnStateEnter(this, GetCurrentAnimatorStateInfo(0), 0);
            }
            if (current != null)
                foreach (StateMachineBehaviour behaviour in current.behaviours)
                    behaviour.OnStateUpdate(this, GetCurrentAnimatorStateInfo(0), 0);
        }

        private float Value(string name)
        {
            values.TryGetValue(name, out object value);
            return value is bool b ? (b ? 1f : 0f) : value is int i ? i : value is float f ? f : 0f;
        }

        private void ReadStates(RuntimeAnimatorController newGraph)
        {
            graph = newGraph;
            states.Clear();
            current = played = null;
            if (!live.Contains(this))
                live.Add(this);
            if (newGraph == null || newGraph.statesJson == null)
                return;
            using (var document = System.Text.Json.JsonDocument.Parse(newGraph.statesJson))
                foreach (var state in document.RootElement.EnumerateArray())
                {
                    var read = new GraphState { name = state.GetProperty("name").GetString(), when = new Dictionary<string, float>() };
                    read.behaviours = state.TryGetProperty("behaviours", out var behaviours)
                        ? behaviours.EnumerateArray().Select(b => (StateMachineBehaviour)AssetReader.Read(b, typeof(StateMachineBehaviour), read.name)).ToArray()
                        : new StateMachineBehaviour[0];
                    if (state.TryGetProperty("when", out var when))
                        foreach (var condition in when.EnumerateObject())
                            read.when[condition.Name] = condition.Value.ValueKind == System.Text.Json.JsonValueKind.True ? 1f
                                : condition.Value.ValueKind == System.Text.Json.JsonValueKind.False ? 0f : condition.Value.GetSingle();
                    states.Add(read);
                }
        }

        private void Set(string name, AnimatorControllerParameterType type, object value)
        {
            if (!parameterInfo.ContainsKey(name))
                parameterInfo[name] = new AnimatorControllerParameter { name = name, type = type };
            values[name] = value;
        }

        private void Restart(float elapsed)
        {
            stateElapsed = elapsed;
            sampledAt = Time.time;
        }

        private void Sample()
        {
            stateElapsed += (Time.time - sampledAt) * stateSpeed;
            sampledAt = Time.time;
        }

        private AnimationClip StateClip()
        {
            return controller != null && names.TryGetValue(stateHash, out string name) ? controller.ClipOf(name) : null;
        }

        private float StateLength()
        {
            AnimationClip clip = StateClip();
            return clip != null && clip.length > 0f ? clip.length : 1f;
        }
    }

    /// <summary>A script on an animator state; the Animator calls OnStateEnter, OnStateUpdate and
    /// OnStateExit (see Animator), none of the others.</summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
        {
        }

        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash)
        {
        }
    }

    /// <summary>The legacy animation component. Clips come from assets, which the stand-in does not
    /// load, so it holds none: no state to index, nothing to play.</summary>
    public class Animation : Behaviour
    {
        public AnimationState this[string name]
        {
            get { return null; }
        }

        public bool Play(string animation)
        {
            return false;
        }
    }

    public sealed class AnimationState
    {
        public static implicit operator bool(AnimationState exists)
        {
            return exists != null;
        }
    }
}
