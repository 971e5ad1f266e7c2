// Stands in for UnityEngine.AssetBundle and AssetBundleRequest. LoadFromFile opens a FOLDER: an asset is
// matched by file name without extension (case-insensitive; a path or extension in the asset name is
// ignored). TextAsset: a .bytes, else .txt, else .json file. Sprite/Texture2D/AudioClip/Material: blank, named after the
// asset. GameObject: a blank template with one child. ScriptableObject T: CreateInstance, its fields filled
// from <name>.json (System.Text.Json, fields included; a string stands for a Unity object of that name).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    public sealed class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; }
        internal AssetBundleRequest(Object asset) { this.asset = asset; }
    }

    public sealed class AssetBundle : Object
    {
        /// <summary>Sub-sprites given by LoadAssetWithSubAssets&lt;Sprite&gt;.</summary>
        internal const int SubSprites = 64;
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Sprite[]> subSprites = new Dictionary<string, Sprite[]>();
        static readonly string[] textExtensions = { ".bytes", ".txt", ".json" };
        readonly string folder;

        AssetBundle(string folder) { this.folder = folder; name = Path.GetFileName(folder); }

        internal static void ClearCache() { cache.Clear(); subSprites.Clear(); }

        /// <summary>Opens the folder <paramref name="path"/>; null when there is none.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (!Directory.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            // Unity refuses a bundle that is already loaded; here the same folder opens again as
            // often as asked, and every opening shares the static caches.
            return new AssetBundle(Path.GetFullPath(path));
        }

        public string[] GetAllAssetNames() =>
            Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .Select(f => Path.GetRelativePath(folder, f).Replace('\\', '/').ToLowerInvariant()).OrderBy(n => n, StringComparer.Ordinal).ToArray();

        public T LoadAsset<T>(string name) where T : Object => (T)Load(name, typeof(T));

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => new AssetBundleRequest(Load(name, typeof(T)));

        public T[] LoadAssetWithSubAssets<T>(string name) where T : Object
        {
            // Always 64 blank sprites, name_0 to name_63, the same instances on each call,
            // whatever files exist; Unity returns the sprites actually in the asset.
            if (typeof(T) == typeof(Sprite))
            {
                var key = folder + "|" + Key(name);
                if (!subSprites.TryGetValue(key, out var set))
                {
                    var n = Path.GetFileNameWithoutExtension(name);
                    subSprites[key] = set = Enumerable.Range(0, SubSprites).Select(i => Sprite.Blank(n + "_" + i)).ToArray();
                }
                return (T[])(object)set.Clone();
            }
            var one = Load(name, typeof(T));
            return one == null ? Array.Empty<T>() : new[] { (T)one };
        }

        /// <summary>
        /// Empty here: Unity frees the bundle and, given true, destroys the objects loaded from it;
        /// in this stub the static cache keeps handing out the same objects.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { }

        static string Key(string assetName) => Path.GetFileNameWithoutExtension(assetName.Replace('\\', '/')).ToLowerInvariant();

        string File(string assetName, params string[] extensions)
        {
            var key = Key(assetName);
            var wanted = Path.GetExtension(assetName).ToLowerInvariant();
            var matches = Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .Where(f => Key(f) == key && (extensions.Length == 0 || extensions.Contains(Path.GetExtension(f).ToLowerInvariant()))).ToList();
            return matches.FirstOrDefault(f => Path.GetExtension(f).ToLowerInvariant() == wanted)
                ?? matches.OrderBy(f => Array.IndexOf(extensions, Path.GetExtension(f).ToLowerInvariant())).FirstOrDefault();
        }

        internal Object Load(string assetName, Type type)
        {
            var cacheKey = folder + "|" + type.FullName + "|" + Key(assetName);
            if (cache.TryGetValue(cacheKey, out var hit)) return hit;
            var n = Path.GetFileNameWithoutExtension(assetName);
            Object asset = null;
            // Sprites, textures, clips, materials, GameObjects and ScriptableObjects are made even
            // when no file has that name, where Unity returns null; only a text asset with no
            // matching file gives null.
            if (type == typeof(Sprite)) asset = Sprite.Blank(n);
            else if (type == typeof(Texture2D) || type == typeof(Texture)) asset = new Texture2D(100, 100) { name = n };
            else if (type == typeof(AudioClip)) asset = new AudioClip(n);
            else if (type == typeof(Material)) asset = new Material(n);
            else if (type == typeof(GameObject)) asset = Placeholders.Template(n, null, null, true);
            else if (typeof(ScriptableObject).IsAssignableFrom(type)) asset = LoadScriptable(n, type);
            else if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                var f = File(assetName, textExtensions);
                if (f != null) asset = new TextAsset(System.IO.File.ReadAllBytes(f)) { name = n };
            }
            if (asset != null) cache[cacheKey] = asset;
            return asset;
        }

        Object LoadScriptable(string n, Type type)
        {
            var f = File(n + ".json", ".json");
            ScriptableObject so;
            if (f == null) so = ScriptableObject.CreateInstance(type);
            else
            {
                var options = new JsonSerializerOptions { IncludeFields = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
                options.Converters.Add(new JsonStringEnumConverter());
                options.Converters.Add(new ObjectByName(this));
                so = (ScriptableObject)JsonSerializer.Deserialize(System.IO.File.ReadAllText(f), type, options) ?? ScriptableObject.CreateInstance(type);
            }
            so.name = n;
            return so;
        }

        /// <summary>Reads a JSON string as the bundle's asset of that name (null stays null).</summary>
        sealed class ObjectByName : JsonConverterFactory
        {
            readonly AssetBundle bundle;
            internal ObjectByName(AssetBundle bundle) { this.bundle = bundle; }
            public override bool CanConvert(Type t) => typeof(Object).IsAssignableFrom(t) && !typeof(ScriptableObject).IsAssignableFrom(t);
            public override JsonConverter CreateConverter(Type t, JsonSerializerOptions o) =>
                (JsonConverter)Activator.CreateInstance(typeof(One<>).MakeGenericType(t), bundle);

            sealed class One<T> : JsonConverter<T> where T : Object
            {
                readonly AssetBundle bundle;
                public One(AssetBundle bundle) { this.bundle = bundle; }
                public override T Read(ref Utf8JsonReader r, Type t, JsonSerializerOptions o) =>
                    r.TokenType == JsonTokenType.String ? (T)bundle.Load(r.GetString(), t) : null;
                public override void Write(Utf8JsonWriter w, T v, JsonSerializerOptions o) => w.WriteStringValue(v?.name);
            }
        }
    }
}
