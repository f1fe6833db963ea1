// Stand-in for Unity's animation API: Animator (with AnimatorStateInfo, AnimatorClipInfo,
// AnimatorControllerParameter), RuntimeAnimatorController, AnimatorOverrideController,
// AnimationClip, AnimationClipPair, the legacy Animation/AnimationState, StateMachineBehaviour.
// A controller's state graph here is its states only (no transitions): an Animator keeps the
// parameters it is given and the state last played, and enters a state's behaviours; nothing moves
// a model.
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
        /// <summary>The state machine's states, the first the default one: each a name and the JSON
        /// of its behaviours (every Animator makes its own, as Unity does).</summary>
        internal readonly List<KeyValuePair<string, string[]>> states = new List<KeyValuePair<string, string[]>>();

        internal virtual List<KeyValuePair<string, string[]>> States
        {
            get { return states; }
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

        internal override List<KeyValuePair<string, string[]>> States
        {
            get { return states.Count > 0 || runtimeAnimatorController == null ? states : runtimeAnimatorController.States; }
        }

        /// <summary>A controller file: { "states": [ { "name": ..., "behaviours": [ { "$type": ..., fields } ] } ] }.</summary>
        internal static AnimatorOverrideController Read(string file, string name)
        {
            var controller = new AnimatorOverrideController { name = name };
            using (var document = System.Text.Json.JsonDocument.Parse(System.IO.File.ReadAllText(file)))
                if (document.RootElement.TryGetProperty("states", out var states))
                    foreach (var state in states.EnumerateArray())
                        controller.states.Add(new KeyValuePair<string, string[]>(state.GetProperty("name").GetString(),
                            state.GetProperty("behaviours").EnumerateArray().Select(b => b.GetRawText()).ToArray()));
            return controller;
        }

        internal override AnimationClip ClipOf(string stateName)
        {
            return this[stateName] ?? runtimeAnimatorController?.ClipOf(stateName);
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
    /// transitions or layers beyond the base layer. The state's behaviours hear OnStateExit and
    /// OnStateEnter when the engine evaluates the animator after the frame's Update.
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
        private readonly List<KeyValuePair<int, StateMachineBehaviour[]>> machine = new List<KeyValuePair<int, StateMachineBehaviour[]>>();
        private int enteredHash;
        private bool enterPending;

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
                machine.Clear();
                if (controller != null)
                    foreach (var state in controller.States)
                        machine.Add(new KeyValuePair<int, StateMachineBehaviour[]>(StringToHash(state.Key), state.Value.Select(json =>
                        {
                            using (var document = System.Text.Json.JsonDocument.Parse(json))
                                return (StateMachineBehaviour)AssetReader.Read(document.RootElement, typeof(StateMachineBehaviour), state.Key);
                        }).ToArray()));
                if (machine.Count > 0)
                    stateHash = machine[0].Key;
                enteredHash = 0;
                enterPending = machine.Count > 0;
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
            stateHash = stateNameHash;
            statePlayed = true;
            enterPending = machine.Count > 0;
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

        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            return GetBehaviours<T>().FirstOrDefault();
        }

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour
        {
            return machine.SelectMany(state => state.Value).OfType<T>().ToArray();
        }

        /// <summary>The engine's evaluation after Update: a state played (or the default state of a
        /// new controller) is left and entered by its behaviours.</summary>
        internal void Evaluate()
        {
            if (!enterPending || !isActiveAndEnabled)
                return;
            enterPending = false;
            AnimatorStateInfo info = GetCurrentAnimatorStateInfo(0);
            foreach (var state in machine.Where(s => s.Key == enteredHash).ToArray())
                foreach (StateMachineBehaviour behaviour in state.Value)
                    behaviour.OnStateExit(this, info, 0);
            enteredHash = stateHash;
            foreach (var state in machine.Where(s => s.Key == stateHash).ToArray())
                foreach (StateMachineBehaviour behaviour in state.Value)
                    behaviour.OnStateEnter(this, info, 0);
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

    /// <summary>A script on an animator state; the engine here calls OnStateEnter and OnStateExit.</summary>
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
