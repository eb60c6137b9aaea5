// Stand-in for UnityEngine.AssetBundle: a bundle is a folder on disk whose files load like Resources (text as TextAsset, the rest as placeholders).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : ResourceRequest
    {
        public Object[] allAssets { get; internal set; }
    }

    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> loadedBundles = new List<AssetBundle>();
        string folder;

        public bool isStreamedSceneAssetBundle { get; private set; }

        public static AssetBundle LoadFromFile(string path)
        {
            if (!Directory.Exists(path) && !File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            var b = new AssetBundle { folder = Directory.Exists(path) ? path : null, name = Path.GetFileName(path) };
            b.isStreamedSceneAssetBundle = b.GetAllScenePaths().Length > 0;
            loadedBundles.Add(b);
            return b;
        }
        /// <summary>
        /// The crc and offset arguments are ignored in this stub, unlike Unity, which fails the
        /// load on a CRC mismatch and starts reading the file at the given offset.
        /// </summary>
        public static AssetBundle LoadFromFile(string path, uint crc) { return LoadFromFile(path); }
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset) { return LoadFromFile(path); }
        /// <summary>
        /// The returned request is already complete, unlike Unity, where an async load finishes
        /// over later frames.
        /// </summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return Done(LoadFromFile(path)); }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc) { return Done(LoadFromFile(path)); }
        /// <summary>
        /// The bytes are ignored and the bundle is empty, unlike Unity, which reads the bundle from
        /// the given data.
        /// </summary>
        public static AssetBundle LoadFromMemory(byte[] binary) { var b = new AssetBundle(); loadedBundles.Add(b); return b; }
        public static AssetBundle LoadFromMemory(byte[] binary, uint crc) { return LoadFromMemory(binary); }
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) { return Done(LoadFromMemory(binary)); }
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc) { return Done(LoadFromMemory(binary)); }
        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() { return loadedBundles.ToArray(); }
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { foreach (var b in loadedBundles.ToArray()) b.Unload(unloadAllObjects); }

        static AssetBundleCreateRequest Done(AssetBundle b)
        {
            var r = new AssetBundleCreateRequest { assetBundle = b };
            r.Complete();
            return r;
        }

        IEnumerable<string> Files() { return folder == null ? new string[0] : Resources.Files(folder, true); }

        public bool Contains(string name) { return folder != null && Resources.FindFile(folder, name) != null; }
        public string[] GetAllAssetNames() { return Files().Where(f => !f.EndsWith(".unity")).Select(f => Path.GetRelativePath(folder, f).Replace('\\', '/').ToLowerInvariant()).ToArray(); }
        public string[] GetAllScenePaths() { return Files().Where(f => f.EndsWith(".unity")).Select(f => Path.GetRelativePath(folder, f).Replace('\\', '/')).ToArray(); }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
        public Object LoadAsset(string name, Type type)
        {
            string file = folder == null ? null : Resources.FindFile(folder, name) ?? Files().FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileNameWithoutExtension(name));
            return file == null ? null : Resources.MakeAsset(file, type);
        }
        public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }
        public AssetBundleRequest LoadAssetAsync<T>(string name) { return LoadAssetAsync(name, typeof(T)); }
        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            Object a = LoadAsset(name, type);
            var r = new AssetBundleRequest { loaded = a, allAssets = a == null ? new Object[0] : new[] { a } };
            r.Complete();
            return r;
        }
        public Object[] LoadAllAssets() { return LoadAllAssets(typeof(Object)); }
        public T[] LoadAllAssets<T>() where T : Object { return LoadAllAssets(typeof(T)).Cast<T>().ToArray(); }
        public Object[] LoadAllAssets(Type type) { return Files().Select(f => Resources.MakeAsset(f, type)).Where(o => o != null).ToArray(); }
        public AssetBundleRequest LoadAllAssetsAsync() { return LoadAllAssetsAsync(typeof(Object)); }
        public AssetBundleRequest LoadAllAssetsAsync(Type type)
        {
            Object[] all = LoadAllAssets(type);
            var r = new AssetBundleRequest { loaded = all.FirstOrDefault(), allAssets = all };
            r.Complete();
            return r;
        }

        /// <summary>
        /// The flag is ignored, unlike Unity, where true also destroys the objects already loaded
        /// from the bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            loadedBundles.Remove(this);
            destroyed = true;
        }
    }

    // Stand-in for UnityEngine.Hash128, the version key of a cached bundle.
    [Serializable]
    public struct Hash128 : IEquatable<Hash128>
    {
        readonly string value;
        Hash128(string v) { value = v; }
        public bool isValid { get { return !string.IsNullOrEmpty(value); } }
        public static Hash128 Parse(string hashString) { return new Hash128(hashString); }
        /// <summary>
        /// This gives only 8 hex digits taken from string.GetHashCode, which .NET may vary from run
        /// to run, unlike Unity's 128-bit hash, which is the same for the same data.
        /// </summary>
        public static Hash128 Compute(string data) { return new Hash128(data == null ? null : data.GetHashCode().ToString("x8")); }
        public bool Equals(Hash128 other) { return value == other.value; }
        public override bool Equals(object obj) { return obj is Hash128 h && Equals(h); }
        public override int GetHashCode() { return value == null ? 0 : value.GetHashCode(); }
        public override string ToString() { return value ?? "00000000000000000000000000000000"; }
        public static bool operator ==(Hash128 a, Hash128 b) { return a.Equals(b); }
        public static bool operator !=(Hash128 a, Hash128 b) { return !a.Equals(b); }
    }
}
