// Stand-in for UnityEngine.Resources: Resources/<path>.json holds an asset's serialized fields (see DEVELOPERS.md),
// read with Newtonsoft.Json under Unity's serialization rules. A loaded path always gives the same instance.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using StandIn;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> Cache = new(StringComparer.OrdinalIgnoreCase);

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            path = path.Replace('\\', '/').Trim('/');
            if (Cache.TryGetValue(path, out var cached))
                return systemTypeInstance.IsInstanceOfType(cached) ? cached
                    : cached is Component c && systemTypeInstance == typeof(GameObject) ? c.gameObject
                    : cached is GameObject g && typeof(Component).IsAssignableFrom(systemTypeInstance) ? g.GetComponent(systemTypeInstance) : null;
            var file = Path.Combine(Engine.ResourcesPath, path + ".json");
            if (!File.Exists(file)) return null;
            var json = JObject.Parse(File.ReadAllText(file));
            var type = systemTypeInstance;
            if (json.TryGetValue("$type", out var tn))
            {
                type = ResolveType((string)tn);
                json.Remove("$type");
                if (type == null || !systemTypeInstance.IsAssignableFrom(type)) return null;
            }
            var name = Path.GetFileNameWithoutExtension(file);
            bool prefab = type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
            var asset = prefab ? Placeholders.NewObject(Placeholders.Concrete(type), name, null, true) : (Object)Fields.New(type);
            asset.name = name;
            Cache[path] = asset;
            if (asset is not GameObject) using (var reader = json.CreateReader()) Serializer.Populate(reader, asset);
            if (asset is Component comp) Placeholders.FillIn(comp, true, 0, new List<Type>());
            else Fields.Normalize(asset);
            if (asset is ScriptableObject so) ScriptableObject.Awoken(so);
            return asset;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(Engine.ResourcesPath, path);
            // Only a folder is handled here: a path naming one asset file gives an empty array,
            // unlike Unity, which then returns the assets in that file.
            if (!Directory.Exists(dir)) return Array.Empty<T>();
            return Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Path.GetRelativePath(Engine.ResourcesPath, f)[..^5])
                .Select(p => Load(p, typeof(T)) as T).Where(a => a != null).ToArray();
        }

        private static Type ResolveType(string name)
        {
            var t = Type.GetType(name);
            if (t != null) return t;
            var simple = name.Split(',')[0].Trim();
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(simple)).FirstOrDefault(x => x != null);
        }

        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            SerializationBinder = new Binder(),
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
        });

        private sealed class Binder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName) => ResolveType(assemblyName == null ? typeName : typeName + ", " + assemblyName);
        }

        // Fields only, by Unity's rules; [SerializeReference] values carry $type; an asset reference is its path.
        private sealed class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) => Fields.Serialized(objectType).Cast<MemberInfo>().ToList();

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                if (c.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface) c.DefaultCreator = () => Fields.New(objectType);
                return c;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                var f = (FieldInfo)member;
                p.Readable = p.Writable = true;
                p.PropertyName = f.Name;
                if (f.IsDefined(typeof(SerializeReference))) { p.TypeNameHandling = TypeNameHandling.Auto; p.ItemTypeNameHandling = TypeNameHandling.Auto; }
                if (typeof(Object).IsAssignableFrom(f.FieldType)) p.Converter = new AssetPath();
                else if (Fields.IsList(f.FieldType) && typeof(Object).IsAssignableFrom(Fields.ElementType(f.FieldType))) p.ItemConverter = new AssetPath();
                return p;
            }
        }

        private sealed class AssetPath : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var path = reader.Value as string;
                return string.IsNullOrEmpty(path) ? null : Load(path, objectType);
            }
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteValue((value as Object)?.name);
        }
    }
}
