// Part of the Playlive stand-in server: the resources it serves, read from the data/ folder beside
// the running assembly. Every file is a file resource (label: its name without extension; also found
// by its name or its path under data/; version, checksum and dates from the file); JSON files are also custom resources; items, item
// packages, settings and IAP packages are the arrays in data/Playlive/items.json, item_packages.json,
// settings.json and iap_packages.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Selrolor.Playlive.Entities;
using UnityEngine.Networking;

namespace Selrolor.Playlive.Server
{
    public static class Data
    {
        public static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "data"); } }

        static readonly Dictionary<Type, string> catalogs = new Dictionary<Type, string>
        {
            { typeof(Item), "items.json" },
            { typeof(ItemPackage), "item_packages.json" },
            { typeof(Setting), "settings.json" },
            { typeof(IAPPackage), "iap_packages.json" },
        };

        static IEnumerable<string> Files()
        {
            return Directory.Exists(Folder) ? Directory.EnumerateFiles(Folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>();
        }

        static string RelativePath(string file) { return Path.GetRelativePath(Folder, file).Replace('\\', '/'); }

        internal static string FindFile(string label)
        {
            if (string.IsNullOrEmpty(label)) return null;
            List<string> files = Files().ToList();
            return files.FirstOrDefault(f => RelativePath(f) == label)
                ?? files.FirstOrDefault(f => Path.GetFileName(f) == label)
                ?? files.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == label);
        }

        /// <summary>The parsed JSON of the file with that label, or null.</summary>
        public static object FindJson(string label)
        {
            string file = FindFile(label);
            if (file == null && !label.EndsWith(".json")) file = FindFile(label + ".json");
            return file != null && file.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ? PlainJson.Parse(File.ReadAllText(file)) : null;
        }

        public static List<T> Resources<T>() where T : Resource
        {
            if (typeof(T) == typeof(FileHandler)) return Files().Select(f => (T)(Resource)FileResource(f)).ToList();
            if (typeof(T) == typeof(CustomResource))
                return Files().Where(f => f.EndsWith(".json", StringComparison.OrdinalIgnoreCase)).Select(f => (T)(Resource)CustomResource(f)).ToList();
            string catalog = Path.Combine(Folder, "Playlive", catalogs[typeof(T)]);
            List<T> list = File.Exists(catalog) ? PlainJson.Deserialize<List<T>>(File.ReadAllText(catalog)) : new List<T>();
            foreach (T r in list)
                if (string.IsNullOrEmpty(r.Id)) r.Id = r.Label;
            return list;
        }

        static readonly Dictionary<string, (DateTime, long, string)> checksums = new Dictionary<string, (DateTime, long, string)>();

        static string Checksum(FileInfo info)
        {
            lock (checksums)
            {
                if (checksums.TryGetValue(info.FullName, out var known) && known.Item1 == info.LastWriteTimeUtc && known.Item2 == info.Length)
                    return known.Item3;
                using (var md5 = MD5.Create())
                using (var stream = info.OpenRead())
                {
                    string sum = Convert.ToHexString(md5.ComputeHash(stream)).ToLowerInvariant();
                    checksums[info.FullName] = (info.LastWriteTimeUtc, info.Length, sum);
                    return sum;
                }
            }
        }

        internal static FileHandler FileResource(string file)
        {
            var info = new FileInfo(file);
            return new FileHandler
            {
                Id = RelativePath(file),
                Label = Path.GetFileNameWithoutExtension(file),
                Version = (uint)new DateTimeOffset(info.LastWriteTimeUtc).ToUnixTimeSeconds(),
                Checksum = Checksum(info),
                Size = info.Length,
                Mimetype = MimeType(file),
                Created = info.CreationTimeUtc,
                Updated = info.LastWriteTimeUtc,
                Path = new Uri(global::Selrolor.Playlive.Registry.PlatformURL, "files/" + Uri.EscapeDataString(RelativePath(file)).Replace("%2F", "/")).ToString(),
            };
        }

        internal static CustomResource CustomResource(string file)
        {
            FileHandler f = FileResource(file);
            return new CustomResource
            {
                Id = f.Id, Label = f.Label, Version = f.Version, Mimetype = f.Mimetype,
                Created = f.Created, Updated = f.Updated, Content = PlainJson.Parse(File.ReadAllText(file))
            };
        }

        static string MimeType(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".json": return "application/json";
                case ".xml": return "application/xml";
                case ".txt": return "text/plain";
                case ".png": return "image/png";
                case ".jpg": return "image/jpeg";
                default: return "application/octet-stream";
            }
        }

        static bool answering;

        /// <summary>Lets the engine's UnityWebRequest reach the server's file URLs (other URLs stay offline).</summary>
        public static void AnswerWebRequests()
        {
            if (answering) return;
            answering = true;
            Func<UnityWebRequest, WebResponse> other = UnityWebRequest.Handler;
            UnityWebRequest.Handler = request =>
            {
                Uri platform = global::Selrolor.Playlive.Registry.PlatformURL;
                if (platform == null || request.url == null || !request.url.StartsWith(platform.ToString(), StringComparison.Ordinal))
                    return other?.Invoke(request);
                try { return new WebResponse(200, Download(request.url)); }
                catch (PlayliveException e) { return new WebResponse(404, e.Message); }
            };
        }

        /// <summary>The content behind a file resource's Path.</summary>
        public static byte[] Download(string url)
        {
            Uri platform = global::Selrolor.Playlive.Registry.PlatformURL;
            string prefix = platform == null ? null : new Uri(platform, "files/").ToString();
            if (prefix == null || url == null || !url.StartsWith(prefix, StringComparison.Ordinal))
                throw new ServerUnreachableException("Offline: " + url + " cannot be reached");
            string file = FindFile(Uri.UnescapeDataString(url.Substring(prefix.Length)));
            if (file == null) throw new UndefinedObjectException("No file at " + url);
            return File.ReadAllBytes(file);
        }
    }

    public partial class PlayliveServer
    {
        /// <summary>Resources matching the criteria (a version given in ResourceCriteria is ignored: the data/ files are the one version served).</summary>
        public IList<T> GetResources<T>(Criteria criteria) where T : Resource
        {
            return (criteria ?? new Criteria()).Apply(Data.Resources<T>(), (r, f) =>
                f == "id" ? r.Id : f == "label" ? r.Label : f == "mimetype" ? r.Mimetype : f == "version" ? (object)r.Version : null,
                r => r.Properties);
        }

        public T GetResourceByLabel<T>(string label, uint version) where T : Resource
        {
            T found;
            if (typeof(T) == typeof(FileHandler) || typeof(T) == typeof(CustomResource))
            {
                string file = Data.FindFile(label);
                if (file != null && typeof(T) == typeof(CustomResource) && !file.EndsWith(".json", StringComparison.OrdinalIgnoreCase)) file = null;
                found = file == null ? null : typeof(T) == typeof(FileHandler) ? (T)(Resource)Data.FileResource(file) : (T)(Resource)Data.CustomResource(file);
            }
            else
            {
                List<T> all = Data.Resources<T>();
                found = all.Find(r => r.Label == label) ?? all.Find(r => r.Id == label);
            }
            if (found == null) throw new UndefinedObjectException("No resource labelled " + label);
            return found;
        }

        public byte[] Download(string url)
        {
            return Data.Download(url);
        }
    }
}
