/*
 * EngineHost: the stand-in's one entry for the host, and not part of Unity's API. Unity itself
 * owns the frame loop; here example/ and the tests drive it:
 *
 *   EngineHost.Frame()             runs one frame: Time advances by FrameStep (deltaTime is
 *                                  FrameStep * Time.timeScale; unscaled and realtime advance by
 *                                  FrameStep), then Start for scripts not yet started,
 *                                  FixedUpdate, the physics step's trigger messages (Physics),
 *                                  Update, due Invoke calls, coroutines, the
 *                                  animators' update (Animator), LateUpdate,
 *                                  OnGUI, end-of-frame coroutines, the objects Destroy queued, and
 *                                  the scene loads asked for; after Application.Quit, it sends
 *                                  OnApplicationQuit.
 *   EngineHost.Run(maxFrames)      runs frames until Application.Quit or maxFrames; returns the
 *                                  number of frames run.
 *   EngineHost.Reset()             destroys every object but the loaded prefabs, forgets the
 *                                  registered scenes and restarts time, for a fresh run in the
 *                                  same process (tests).
 *   EngineHost.RegisterScene(name, build)
 *                                  the host's part of a scene: `build` creates the scene's root
 *                                  objects when SceneManager loads that name.
 *
 * Everything runs on the calling thread, and time is a fixed step, so a run repeats exactly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>The time one frame takes, in seconds.</summary>
        public const float FrameStep = 0.02f;

        internal static readonly SceneRegistry Scene = new SceneRegistry();
        internal static readonly SceneLoader Scenes = new SceneLoader();

        internal static bool quitRequested;

        public static void Frame()
        {
            Time.Advance(FrameStep);

            foreach (MonoBehaviour behaviour in Scene.LiveBehaviours())
                if (behaviour && behaviour.isActiveAndEnabled && behaviour.awoken && !behaviour.started)
                {
                    behaviour.started = true;
                    if (Scene.Call(behaviour, "Start") is IEnumerator routine)
                        behaviour.StartCoroutine(routine);
                }

            Scene.CallAll("FixedUpdate");
            Physics.SendTriggers();
            Scene.StepCoroutines(Coroutine.Phase.Fixed);
            Scene.CallAll("Update");
            Scene.RunInvokes();
            Scene.StepCoroutines(Coroutine.Phase.Update);
            Animator.UpdateAll();
            Scene.CallAll("LateUpdate");
            Scene.CallAll("OnGUI");
            Scene.StepCoroutines(Coroutine.Phase.EndOfFrame);
            Scene.DestroyDue();
            Scenes.Advance();
            if (quitRequested)
                foreach (MonoBehaviour behaviour in Scene.LiveBehaviours())
                    if (behaviour && behaviour.awoken)
                        Scene.Call(behaviour, "OnApplicationQuit");
        }

        /// <summary>Registers the code that creates a scene's root objects when the scene of this
        /// name loads (Unity would read them from the scene file).</summary>
        public static void RegisterScene(string name, Action build)
        {
            Scenes.builders[name] = build;
        }

        public static int Run(int maxFrames = int.MaxValue)
        {
            int frames = 0;
            while (!quitRequested && frames < maxFrames)
            {
                Frame();
                frames++;
            }
            return frames;
        }

        public static void Reset()
        {
            Scene.Clear();
            Scenes.Clear();
            InputState.Clear();
            Time.Restart();
            quitRequested = false;
        }
    }

    /// <summary>Every live game object, and the engine's calls into their scripts.</summary>
    internal sealed class SceneRegistry
    {
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        private readonly List<GameObject> objects = new List<GameObject>();
        private readonly List<Object> assets = new List<Object>();
        private readonly List<(Object target, float time)> destroyQueue = new List<(Object, float)>();

        public IEnumerable<GameObject> Objects
        {
            get { return objects.ToArray(); }
        }

        public void Register(GameObject gameObject)
        {
            objects.Add(gameObject);
        }

        /// <summary>Keeps an object that lives outside the scenes (a ScriptableObject, a loaded
        /// asset) findable until it is destroyed.</summary>
        public void RegisterAsset(Object asset)
        {
            assets.Add(asset);
        }

        public void ParentChanged(GameObject gameObject)
        {
        }

        public IEnumerable<MonoBehaviour> LiveBehaviours()
        {
            foreach (GameObject gameObject in objects.ToArray())
                foreach (Component component in gameObject.components.ToArray())
                    if (component is MonoBehaviour behaviour)
                        yield return behaviour;
        }

        public IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (Object asset in assets.ToArray())
                if (asset && type.IsInstanceOfType(asset))
                    yield return asset;
            foreach (GameObject gameObject in objects.ToArray())
            {
                if (!gameObject || !(includeInactive || gameObject.activeInHierarchy))
                    continue;
                if (type.IsInstanceOfType(gameObject))
                    yield return gameObject;
                foreach (Component component in gameObject.components.ToArray())
                    if (component && type.IsInstanceOfType(component))
                        yield return component;
            }
        }

        public void ComponentAdded(Component component)
        {
            if (component is MonoBehaviour behaviour && component.gameObject.activeInHierarchy)
                Wake(behaviour);
        }

        public void ActivationChanged(GameObject gameObject, bool nowActive)
        {
            foreach (Transform t in gameObject.transform.SelfAndDescendants().ToArray())
            {
                if (!ActiveUpTo(t, gameObject.transform))
                    continue;
                foreach (Component component in t.gameObject.components.ToArray())
                {
                    if (!(component is MonoBehaviour behaviour) || !behaviour)
                        continue;
                    if (nowActive)
                    {
                        if (t.gameObject.activeInHierarchy)
                            Wake(behaviour);
                    }
                    else if (behaviour.awoken)
                    {
                        if (behaviour.enabled)
                            Call(behaviour, "OnDisable");
                        behaviour.StopAllCoroutines();
                    }
                }
            }
        }

        public void EnabledChanged(Behaviour component)
        {
            if (component is MonoBehaviour behaviour && behaviour.awoken && behaviour.gameObject.activeInHierarchy)
                Call(behaviour, behaviour.enabled ? "OnEnable" : "OnDisable");
        }

        public void QueueDestroy(Object target, float delay)
        {
            destroyQueue.Add((target, Time.time + delay));
        }

        public void DestroyDue()
        {
            var due = destroyQueue.Where(d => d.time <= Time.time).ToArray();
            destroyQueue.RemoveAll(d => d.time <= Time.time);
            foreach (var entry in due)
                DestroyNow(entry.target);
        }

        public void DestroyNow(Object target)
        {
            if (!target)
                return;
            switch (target)
            {
                case GameObject gameObject:
                    Transform[] all = gameObject.transform.SelfAndDescendants().ToArray();
                    foreach (Transform t in all)
                        foreach (Component component in t.gameObject.components.ToArray())
                            BeforeDestroy(component);
                    foreach (Transform t in all)
                    {
                        foreach (Component component in t.gameObject.components)
                            component.isDestroyed = true;
                        t.gameObject.isDestroyed = true;
                        objects.Remove(t.gameObject);
                    }
                    gameObject.transform.DetachFromParent();
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted.");
                    break;
                case Component component:
                    BeforeDestroy(component);
                    component.isDestroyed = true;
                    component.gameObject.components.Remove(component);
                    break;
                default:
                    Call(target, "OnDisable");
                    Call(target, "OnDestroy");
                    target.isDestroyed = true;
                    assets.Remove(target);
                    break;
            }
        }

        private void BeforeDestroy(Component component)
        {
            if (!(component is MonoBehaviour behaviour) || !behaviour.awoken || behaviour.isDestroyed)
                return;
            if (behaviour.isActiveAndEnabled)
                Call(behaviour, "OnDisable");
            Call(behaviour, "OnDestroy");
            behaviour.StopAllCoroutines();
            behaviour.invokes.Clear();
        }

        public void CallAll(string method)
        {
            foreach (MonoBehaviour behaviour in LiveBehaviours())
                if (behaviour && behaviour.started && behaviour.isActiveAndEnabled)
                    Call(behaviour, method);
        }

        public void StepCoroutines(Coroutine.Phase phase)
        {
            foreach (MonoBehaviour behaviour in LiveBehaviours())
                if (behaviour && behaviour.gameObject.activeInHierarchy)
                    foreach (Coroutine coroutine in behaviour.coroutines.ToArray())
                        coroutine.Step(phase);
        }

        public void RunInvokes()
        {
            foreach (MonoBehaviour behaviour in LiveBehaviours())
            {
                if (!behaviour || !behaviour.gameObject.activeInHierarchy)
                    continue;
                foreach (MonoBehaviour.InvokeCall call in behaviour.invokes.ToArray())
                {
                    if (call.dueTime > Time.time || !behaviour.invokes.Contains(call))
                        continue;
                    if (call.repeatRate > 0f)
                        call.dueTime += call.repeatRate;
                    else
                        behaviour.invokes.Remove(call);
                    CallByName(behaviour, call.methodName, null, false);
                }
            }
        }

        public void Clear()
        {
            // Objects made while clearing (the logger's, when an OnDestroy logs an error) go too.
            while (objects.Any(o => o && o.transform.parent == null && !o.isPrefab))
                foreach (GameObject gameObject in objects.ToArray())
                    if (gameObject && gameObject.transform.parent == null && !gameObject.isPrefab)
                        DestroyNow(gameObject);
            objects.RemoveAll(o => !o || !o.transform.root.gameObject.isPrefab);
            destroyQueue.Clear();
        }

        private void Wake(MonoBehaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Call(behaviour, "Awake");
            }
            if (behaviour && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                Call(behaviour, "OnEnable");
        }

        private static bool ActiveUpTo(Transform t, Transform top)
        {
            for (; t != null; t = t.parent)
            {
                if (!t.gameObject.activeSelf && t != top)
                    return false;
                if (t == top)
                    return true;
            }
            return true;
        }

        /// <summary>Calls a script's parameterless message method, as Unity does: it may be private
        /// and declared on a base class. An exception it throws is logged, not passed on.</summary>
        public object Call(Object target, string method)
        {
            MethodInfo info = Find(target.GetType(), method, 0);
            return info == null ? null : Invoke(target, info, new object[0]);
        }

        /// <summary>Calls a message method if the script has one; tells whether it had.</summary>
        public bool CallMessage(Object target, string method, object value)
        {
            MethodInfo info = (value != null ? Find(target.GetType(), method, 1) : null) ?? Find(target.GetType(), method, 0) ?? Find(target.GetType(), method, 1);
            if (info == null)
                return false;
            Invoke(target, info, info.GetParameters().Length == 0 ? new object[0] : new[] { value });
            return true;
        }

        /// <summary>Calls a method by name with no argument or the one given (SendMessage, Invoke,
        /// StartCoroutine by name).</summary>
        public object CallByName(Object target, string method, object value, bool required)
        {
            MethodInfo info = (value != null ? Find(target.GetType(), method, 1) : null) ?? Find(target.GetType(), method, 0) ?? Find(target.GetType(), method, 1);
            if (info == null)
            {
                if (required)
                    Debug.LogError("Method " + method + " not found on " + target.GetType().Name);
                return null;
            }
            var args = info.GetParameters().Length == 0 ? new object[0] : new[] { value };
            return Invoke(target, info, args);
        }

        private static object Invoke(Object target, MethodInfo info, object[] args)
        {
            try
            {
                return info.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        private static MethodInfo Find(Type type, string name, int parameters)
        {
            var key = (type, name, parameters);
            if (methods.TryGetValue(key, out MethodInfo found))
                return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters && !m.ContainsGenericParameters);
                if (found != null)
                    break;
            }
            methods[key] = found;
            return found;
        }
    }
}
