// Stand-in for the MonkeyCache and MonkeyCache.FileStore packages: a file cache with expiry, JSON copies under cache/<ApplicationId>/ in the data folder.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace MonkeyCache
{
    public interface IBarrel
    {
        void Add<T>(string key, T data, TimeSpan expireIn, string eTag = null);

        // The app also calls Add with a capital "Key:" argument name (with string data).
        void Add(string Key, string data, TimeSpan expireIn, string eTag = null);

        // Returns a new copy of what was stored, expired or not; default(T) when the key is missing.
        T Get<T>(string key);

        // True while an entry is stored, expired or not.
        bool Exists(string key);

        // True when the entry's time has passed, or when there is no entry.
        bool IsExpired(string key);

        void Empty(params string[] key);
        void EmptyAll();
        void EmptyExpired();
    }
}

namespace MonkeyCache.FileStore
{
    public class Barrel : IBarrel
    {
        static readonly object gate = new object();
        static Barrel current;

        public static string ApplicationId { get; set; } = "";

        public static IBarrel Current
        {
            get
            {
                lock (gate)
                    return current ?? (current = new Barrel());
            }
        }

        class Entry
        {
            public string Key { get; set; }
            public DateTime ExpiresUtc { get; set; }
            public string ETag { get; set; }
            public string Data { get; set; }
        }

        public void Add<T>(string key, T data, TimeSpan expireIn, string eTag = null)
        {
            var entry = new Entry { Key = key, ExpiresUtc = DateTime.UtcNow + expireIn, ETag = eTag, Data = JsonConvert.SerializeObject(data) };
            lock (gate)
            {
                Directory.CreateDirectory(Folder);
                File.WriteAllText(PathOf(key), JsonConvert.SerializeObject(entry));
            }
        }

        public void Add(string Key, string data, TimeSpan expireIn, string eTag = null) => Add<string>(Key, data, expireIn, eTag);

        public T Get<T>(string key)
        {
            var entry = Read(PathOf(key));
            return entry == null ? default : JsonConvert.DeserializeObject<T>(entry.Data);
        }

        public bool Exists(string key)
        {
            lock (gate)
                return File.Exists(PathOf(key));
        }

        public bool IsExpired(string key)
        {
            var entry = Read(PathOf(key));
            return entry == null || entry.ExpiresUtc < DateTime.UtcNow;
        }

        public void Empty(params string[] key)
        {
            lock (gate)
            {
                foreach (var k in key)
                    if (File.Exists(PathOf(k)))
                        File.Delete(PathOf(k));
            }
        }

        public void EmptyAll()
        {
            lock (gate)
            {
                if (Directory.Exists(Folder))
                    foreach (var file in Directory.GetFiles(Folder, "*.json"))
                        File.Delete(file);
            }
        }

        public void EmptyExpired()
        {
            lock (gate)
            {
                if (!Directory.Exists(Folder))
                    return;
                foreach (var file in Directory.GetFiles(Folder, "*.json"))
                {
                    var entry = Read(file);
                    if (entry == null || entry.ExpiresUtc < DateTime.UtcNow)
                        File.Delete(file);
                }
            }
        }

        static Entry Read(string path)
        {
            lock (gate)
                return File.Exists(path) ? JsonConvert.DeserializeObject<Entry>(File.ReadAllText(path)) : null;
        }

        static string Folder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("OBNELIN_DATA");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".obnelin");
                return Path.Combine(folder, "cache", ApplicationId ?? "");
            }
        }

        // One file per key, named by the key's hash (keys are URLs and other free text).
        static string PathOf(string key)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                return Path.Combine(Folder, BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant() + ".json");
            }
        }
    }
}
