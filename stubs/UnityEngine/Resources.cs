// Stand-in for UnityEngine.Resources: loads from data/Resources/ beside the running assembly (text as TextAsset, the rest as blank placeholders).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Resolves a path against files on disk and builds one object per file and requested type,
    /// cached so that repeated loads give the same instance while it still tests true.
    /// </summary>
    public class ResourceRequest : AsyncOperation
    {
        internal Object loaded;
        public Object asset { get { return loaded; } }
    }

    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
        static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg", ".psd", ".tga", ".bmp", ".gif" };

        public static string RootFolder { get { return Path.Combine(AppContext.BaseDirectory, "data", "Resources"); } }

        internal static void ClearCache() { cache.Clear(); }

        internal static IEnumerable<string> Files(string folder, bool recursive)
        {
            if (!Directory.Exists(folder)) return new string[0];
            return Directory.GetFiles(folder, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .Where(f => !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal);
        }

        static string FindFile(string path) { return FindFile(RootFolder, path); }
        internal static string FindFile(string root, string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string full = Path.Combine(root, path.Replace('\\', '/').TrimStart('/'));
            string dir = Path.GetDirectoryName(full), name = Path.GetFileName(full);
            // The second search also accepts a path that keeps its extension, where Unity needs
            // the extension left off and gives null.
            return Files(dir, false).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name)
                ?? Files(dir, false).FirstOrDefault(f => Path.GetFileName(f) == name);
        }

        internal static Object MakeAsset(string file, Type type)
        {
            var key = (file, type);
            if (cache.TryGetValue(key, out Object cached) && cached) return cached;
            string ext = Path.GetExtension(file).ToLowerInvariant(), name = Path.GetFileNameWithoutExtension(file);
            bool image = imageExtensions.Contains(ext);
            Object result;
            if (type == typeof(Object) || type == typeof(TextAsset))
            {
                if (type == typeof(Object) && image) result = MakeTexture(file);
                else if (type == typeof(Object) && ext == ".prefab") result = MakePrefab(name, null);
                else result = new TextAsset(File.ReadAllBytes(file));
            }
            else if (type == typeof(Sprite))
            {
                Texture2D tex = MakeTexture(file);
                result = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            }
            else if (type == typeof(Texture) || type == typeof(Texture2D)) result = MakeTexture(file);
            else if (type == typeof(GameObject)) result = MakePrefab(name, null);
            else if (typeof(Component).IsAssignableFrom(type)) result = MakePrefab(name, type);
            else if (typeof(ScriptableObject).IsAssignableFrom(type)) result = ScriptableObject.CreateInstance(type);
            else if (!type.IsAbstract && typeof(Object).IsAssignableFrom(type))
                result = (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            else return null;
            if (result == null) return null;
            result.name = name;
            cache[key] = result;
            return result;
        }

        static Texture2D MakeTexture(string file)
        {
            var tex = new Texture2D(2, 2);
            tex.LoadImage(File.ReadAllBytes(file));
            return tex;
        }

        // A prefab: an inactive-in-scene asset object, to be instantiated.
        static Object MakePrefab(string name, Type component)
        {
            var go = new GameObject(name) { isAsset = true };
            if (component == null) return go;
            return go.AddComponent(component);
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            string file = FindFile(path);
            return file == null ? null : MakeAsset(file, systemTypeInstance);
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string folder = Path.Combine(RootFolder, (path ?? "").TrimStart('/'));
            var files = Directory.Exists(folder) ? Files(folder, true) : (FindFile(path) is string f ? new[] { f } : new string[0]);
            return files.Select(f => MakeAsset(f, systemTypeInstance)).Where(o => o != null).ToArray();
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // The load runs at once and the request is already complete when returned, unlike
            // Unity, which finishes it on a later frame.
            var r = new ResourceRequest { loaded = Load(path, type) };
            r.Complete();
            return r;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
        /// <summary>
        /// The body is empty, so the asset stays cached and in memory, whereas Unity unloads it.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfTypeAll(Type type) { return EngineLoop.FindObjects(type, true).ToArray(); }
    }
}
