// Stand-in for Breeze.Sharp metadata (Breeze.Sharp): the entity type of a client class, its key properties and its
// name on the service (read from the service's Metadata document when the manager has fetched it).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace Breeze.Sharp
{
    public class EntityType
    {
        static readonly ConcurrentDictionary<Type, EntityType> Types = new ConcurrentDictionary<Type, EntityType>();

        EntityType(Type clrType)
        {
            ClrType = clrType;
            Name = clrType.Name;
            Namespace = clrType.Namespace;
            // Before metadata is loaded, this stub takes the key from a property named Id, or else
            // Sid, by name alone. Breeze.Sharp reads key properties from the metadata.
            var id = clrType.GetProperty("Id") != null ? "Id" : clrType.GetProperty("Sid") != null ? "Sid" : null;
            KeyProperties = id == null ? new List<string>() : new List<string> { id };
            DefaultResourceName = Name.EndsWith("s") ? Name + "es" : Name.EndsWith("y") ? Name.Substring(0, Name.Length - 1) + "ies" : Name + "s";
        }

        public static EntityType For(Type clrType) => Types.GetOrAdd(clrType, t => new EntityType(t));

        public Type ClrType { get; }
        public string Name { get; internal set; }
        /// <summary>The namespace of the type on the service (e.g. AppModel.Company).</summary>
        public string Namespace { get; internal set; }
        public string DefaultResourceName { get; internal set; }
        public List<string> KeyProperties { get; internal set; }
        internal bool KeyIsIdentity { get; set; } = true;

        /// <summary>The name the service knows the type by, "Name:#Namespace".</summary>
        public string ServerTypeName => Name + ":#" + Namespace;

        public IEntity CreateEntity() => (IEntity)Activator.CreateInstance(ClrType, true);

        public IEnumerable<PropertyInfo> DataProperties => ClrType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.GetIndexParameters().Length == 0 && p.Name != "EntityAspect" && IsData(p.PropertyType));

        internal static bool IsData(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(DateTimeOffset)
                   || t == typeof(TimeSpan) || t == typeof(Guid) || t == typeof(byte[]);
        }

        public override string ToString() => ServerTypeName;
    }

    public class EntityKey
    {
        public EntityKey(EntityType entityType, params object[] values) { EntityType = entityType; Values = values; }
        public EntityType EntityType { get; }
        public object[] Values { get; }
        internal string Text => EntityType.ClrType.FullName + "|" + string.Join("|", Values.Select(v => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)));
        public override bool Equals(object obj) => obj is EntityKey k && k.Text == Text;
        public override int GetHashCode() => Text.GetHashCode();
    }

    public class MetadataStore
    {
        readonly Dictionary<string, JObject> _serverTypes = new Dictionary<string, JObject>();
        readonly Dictionary<string, string> _resourceNames = new Dictionary<string, string>();
        readonly Dictionary<string, string> _clrNames = new Dictionary<string, string>();
        string _namespace;

        public bool IsLoaded { get; private set; }

        public EntityType GetEntityType(Type clrType)
        {
            var type = EntityType.For(clrType);
            if (IsLoaded) Apply(type);
            return type;
        }

        /// <summary>Reads a Breeze metadata document (the EF schema as JSON).</summary>
        internal void Load(string json)
        {
            var token = JToken.Parse(json);
            if (token.Type == JTokenType.String) token = JToken.Parse((string)token);
            var schema = token["schema"] ?? token;
            _namespace = (string)schema["namespace"];
            foreach (var et in AsArray(schema["entityType"]))
                _serverTypes[(string)et["name"]] = (JObject)et;
            // cSpaceOSpaceMapping: pairs of conceptual and CLR full names; the CLR namespace is the one the service's save reads.
            if (schema["cSpaceOSpaceMapping"] is JValue mapping && mapping.Type == JTokenType.String)
                foreach (var pair in JArray.Parse((string)mapping))
                    _clrNames[((string)pair[0]).Split('.').Last()] = (string)pair[1];
            foreach (var set in AsArray(schema["entityContainer"]?["entitySet"]))
            {
                var typeName = ((string)set["entityType"])?.Split('.').Last();
                if (typeName != null) _resourceNames[typeName] = (string)set["name"];
            }
            IsLoaded = true;
        }

        internal void Apply(EntityType type)
        {
            if (_clrNames.TryGetValue(type.Name, out var clrName)) type.Namespace = clrName.Substring(0, clrName.LastIndexOf('.'));
            else if (_namespace != null) type.Namespace = _namespace;
            if (_resourceNames.TryGetValue(type.Name, out var resource)) type.DefaultResourceName = resource;
            if (_serverTypes.TryGetValue(type.Name, out var et))
            {
                var keys = AsArray(et["key"]?["propertyRef"]).Select(k => (string)k["name"]).ToList();
                if (keys.Count > 0) type.KeyProperties = keys;
                var keyProp = AsArray(et["property"]).FirstOrDefault(p => (string)p["name"] == keys.FirstOrDefault());
                type.KeyIsIdentity = keyProp == null || ((string)keyProp["annotation:StoreGeneratedPattern"] ?? (string)keyProp["p1:StoreGeneratedPattern"] ?? "Identity") == "Identity";
            }
        }

        static IEnumerable<JToken> AsArray(JToken t) => t == null ? Enumerable.Empty<JToken>() : t is JArray a ? a : new[] { t };
    }
}
