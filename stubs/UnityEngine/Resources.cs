// Stand-in for UnityEngine.Resources: assets read from the folder <Application.dataPath>/Resources.
// A text file (any extension) loads as a TextAsset; a ScriptableObject loads from its
// ".asset" file (see AssetReader), once: later loads of that path give the same object. Art is not
// decoded: an image file loads as a blank Sprite or Texture2D placeholder (a PNG's size, else
// 1x1); a ".mixer" file loads as an AudioMixerSnapshot of its name; a ".wav" file as an AudioClip
// of its length (from its header). A GameObject, or a component of one, loads from its ".prefab"
// file (see AssetReader), once; an animator override controller from its ".overrideController"
// file: the clips its JSON lists under "clips" ({ "name": clip, "length": seconds }, each the
// override of the original clip of that name) and the states it lists under "states" (see
// Animator).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        private static string Root
        {
            get { return Path.Combine(Application.dataPath, "Resources"); }
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type type)
        {
            string directory = Path.GetDirectoryName(Path.Combine(Root, path));
            string name = Path.GetFileName(path);
            if (name.Length == 0 || !Directory.Exists(directory))
                return null;
            string file = Directory.GetFiles(directory, name + ".*").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
            if (file == null)
                return null;
            if (file.EndsWith(".prefab", StringComparison.Ordinal))
                return LoadPrefab(file, type);
            if (!typeof(ScriptableObject).IsAssignableFrom(type))
                return LoadFile(file, type);
            file = Path.Combine(directory, name + ".asset");
            if (!loaded.TryGetValue(file, out Object asset) || !asset)
                loaded[file] = asset = File.Exists(file) ? AssetReader.Read(file, type) : null;
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string directory = Path.Combine(Root, path);
            if (!Directory.Exists(directory))
                return new T[0];
            return Directory.GetFiles(directory).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => LoadFile(f, typeof(T)) as T).Where(a => a != null).ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return EngineHost.Scene.FindObjects(typeof(T), true).Cast<T>().ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }

        private static Object LoadPrefab(string file, Type type)
        {
            if (!loaded.TryGetValue(file, out Object prefab) || !prefab)
                using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file)))
                    loaded[file] = prefab = AssetReader.ReadPrefab(document.RootElement, Path.GetFileNameWithoutExtension(file));
            if (type.IsInstanceOfType(prefab))
                return prefab;
            return typeof(Component).IsAssignableFrom(type) ? ((GameObject)prefab).GetComponent(type) : null;
        }

        private static Object LoadFile(string file, Type type)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            if (type == typeof(Texture2D) || type == typeof(Sprite))
            {
                // A PNG keeps its size (from its header), so a sprite sheet has its cells.
                byte[] head = File.ReadAllBytes(file);
                bool png = head.Length >= 24 && head[1] == 'P' && head[2] == 'N' && head[3] == 'G';
                var texture = png ? new Texture2D(head[16] << 24 | head[17] << 16 | head[18] << 8 | head[19], head[20] << 24 | head[21] << 16 | head[22] << 8 | head[23]) { name = name } : new Texture2D(1, 1) { name = name };
                return type == typeof(Texture2D) ? texture : (Object)Sprite.Create(texture, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
            }
            if (file.EndsWith(".overrideController", StringComparison.Ordinal) && type.IsAssignableFrom(typeof(AnimatorOverrideController)))
            {
                using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file)))
                {
                    var controller = new AnimatorOverrideController { name = name, statesJson = document.RootElement.TryGetProperty("states", out JsonElement states) ? states.GetRawText() : null };
                    if (document.RootElement.TryGetProperty("clips", out JsonElement clips))
                        foreach (JsonElement clip in clips.EnumerateArray())
                            controller[clip.GetProperty("name").GetString()] = new AnimationClip { name = clip.GetProperty("name").GetString(), length = clip.GetProperty("length").GetSingle() };
                    return controller;
                }
            }
            if (file.EndsWith(".wav", StringComparison.Ordinal) && type == typeof(AudioClip))
            {
                // The canonical header: the bytes per second at 28, the data's size at 40.
                byte[] head = File.ReadAllBytes(file);
                return new AudioClip { name = name, length = (float)BitConverter.ToInt32(head, 40) / BitConverter.ToInt32(head, 28) };
            }
            if (file.EndsWith(".mixer", StringComparison.Ordinal) && type == typeof(Audio.AudioMixerSnapshot))
                return new Audio.AudioMixerSnapshot { name = name };
            if (!type.IsAssignableFrom(typeof(TextAsset)))
                return null;
            return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset(string text) : this(System.Text.Encoding.UTF8.GetBytes(text))
        {
        }

        internal TextAsset(byte[] data)
        {
            this.data = data;
        }

        public string text
        {
            get { return new StreamReader(new MemoryStream(data), System.Text.Encoding.UTF8, true).ReadToEnd(); }
        }
    }
}
