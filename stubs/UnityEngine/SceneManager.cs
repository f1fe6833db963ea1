// Stand-in for UnityEngine.SceneManagement: scenes are built by code the host registers for each
// name (EngineHost.RegisterScene); loading one in Single mode first destroys every root object
// that DontDestroyOnLoad (or HideFlags.DontSave) did not keep. A load completes at the end of the
// frame it is asked in; an async load advances its progress each frame and waits at 0.9 while
// allowSceneActivation is false.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive,
    }

    public struct Scene
    {
        internal int handle;

        public string name
        {
            get { return EngineHost.Scenes.NameOf(handle); }
        }

        public bool isLoaded
        {
            get { return EngineHost.Scenes.IsLoaded(handle); }
        }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene()
        {
            return new Scene { handle = EngineHost.Scenes.activeHandle };
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            EngineHost.Scenes.Queue(sceneName, mode, true);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return EngineHost.Scenes.Queue(sceneName, mode, false);
        }

        public static bool UnloadScene(string sceneName)
        {
            return EngineHost.Scenes.Unload(sceneName);
        }

        internal static void RaiseLoaded(Scene scene, LoadSceneMode mode)
        {
            sceneLoaded?.Invoke(scene, mode);
        }
    }
}

namespace UnityEngine
{
    using UnityEngine.SceneManagement;

    /// <summary>The loaded scenes and the loads under way.</summary>
    internal sealed class SceneLoader
    {
        private const int DontDestroyOnLoadHandle = -1;

        internal readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private readonly Dictionary<int, string> loaded = new Dictionary<int, string> { { 0, "" } };
        private readonly List<Load> loads = new List<Load>();
        private int nextHandle = 1;
        private static bool initializedOnLoad;

        internal int activeHandle;
        internal int creationHandle;

        public string NameOf(int handle)
        {
            return handle == DontDestroyOnLoadHandle ? "DontDestroyOnLoad" : loaded.TryGetValue(handle, out string name) ? name : "";
        }

        public bool IsLoaded(int handle)
        {
            return handle == DontDestroyOnLoadHandle || loaded.ContainsKey(handle);
        }

        public Scene SceneOf(GameObject gameObject)
        {
            GameObject root = gameObject.transform.root.gameObject;
            return new Scene { handle = root.keptOnLoad ? DontDestroyOnLoadHandle : root.sceneHandle };
        }

        public AsyncOperation Queue(string name, LoadSceneMode mode, bool immediate)
        {
            var load = new Load { name = name, mode = mode, operation = new AsyncOperation(), immediate = immediate };
            loads.Add(load);
            return load.operation;
        }

        /// <summary>Runs at the end of every frame: advances the loads and activates those ready.</summary>
        public void Advance()
        {
            foreach (Load load in loads.ToArray())
            {
                AsyncOperation operation = load.operation;
                if (!load.immediate && operation.progress < 0.9f)
                {
                    operation.progress = Math.Min(0.9f, operation.progress + 0.3f);
                    continue;
                }
                if (!load.immediate && !operation.allowSceneActivation)
                    continue;
                loads.Remove(load);
                Activate(load.name, load.mode);
                operation.Complete();
            }
        }

        private void Activate(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject gameObject in EngineHost.Scene.Objects)
                    if (gameObject && gameObject.transform.parent == null && !gameObject.keptOnLoad
                        && (gameObject.hideFlags & HideFlags.DontSave) == 0)
                        EngineHost.Scene.DestroyNow(gameObject);
                loaded.Clear();
            }
            if (!initializedOnLoad)
            {
                initializedOnLoad = true;
                // Every marked method runs here, before the first scene's builder creates any
                // object, whatever load type its attribute names; in Unity the default load type
                // runs such a method only after the first scene has loaded and its objects have
                // woken.
                RunInitializeOnLoadMethods();
            }
            int handle = nextHandle++;
            loaded[handle] = name;
            if (mode == LoadSceneMode.Single)
                activeHandle = handle;
            creationHandle = handle;
            try
            {
                // A name with no builder still counts as loaded and raises sceneLoaded with an
                // empty scene, after Single mode has already destroyed the old objects; Unity
                // instead logs an error for a scene that is not in the build and loads nothing.
                if (builders.TryGetValue(name, out Action build))
                    build();
                else
                    Debug.Log("Scene '" + name + "' has no builder registered by the host: loaded an empty scene.");
            }
            finally
            {
                creationHandle = activeHandle;
            }
            SceneManager.RaiseLoaded(new Scene { handle = handle }, mode);
        }

        /// <summary>Unity runs the static methods marked [RuntimeInitializeOnLoadMethod] once, as the
        /// first scene loads.</summary>
        private static void RunInitializeOnLoadMethods()
        {
            string engine = typeof(EngineHost).Assembly.GetName().Name;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                if (assembly.GetReferencedAssemblies().Any(a => a.Name == engine))
                    foreach (Type type in assembly.GetTypes())
                        foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                            if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false))
                                method.Invoke(null, null);
        }

        public bool Unload(string name)
        {
            int handle = loaded.FirstOrDefault(pair => pair.Value == name).Key;
            // No check keeps the last loaded scene or moves the active scene, so activeHandle can
            // be left naming a removed handle; Unity refuses to unload the only loaded scene and
            // makes another loaded scene active when the active one goes.
            if (!loaded.ContainsKey(handle) || loaded[handle] != name)
                return false;
            foreach (GameObject gameObject in EngineHost.Scene.Objects)
                if (gameObject && gameObject.transform.parent == null && !gameObject.keptOnLoad && gameObject.sceneHandle == handle)
                    EngineHost.Scene.DestroyNow(gameObject);
            loaded.Remove(handle);
            return true;
        }

        public void Clear()
        {
            builders.Clear();
            loaded.Clear();
            loaded[0] = "";
            loads.Clear();
            activeHandle = 0;
            creationHandle = 0;
        }

        private sealed class Load
        {
            public string name;
            public LoadSceneMode mode;
            public AsyncOperation operation;
            public bool immediate;
        }
    }
}
