// Stand-in for Breeze.Sharp.EntityManager and DataService (Breeze.Sharp): an entity cache per service, queries sent
// over HTTP (JSON with $id/$ref references, merged into the cache), local queries, and SaveChanges sending a
// Breeze save bundle and applying the returned entities and key mappings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Breeze.Sharp
{
    public class DataService
    {
        public DataService(string serviceName)
        {
            ServiceName = serviceName.EndsWith("/") ? serviceName : serviceName + "/";
            HttpClient = new HttpClient { BaseAddress = new Uri(ServiceName) };
        }

        public string ServiceName { get; }
        public HttpClient HttpClient { get; }

        public async Task<string> GetAsync(string resourcePath)
        {
            var response = await HttpClient.GetAsync(resourcePath).ConfigureAwait(false);
            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode) throw new DataServiceRequestException(response, content);
            return content;
        }

        public async Task<string> PostAsync(string resourcePath, string json)
        {
            var response = await HttpClient.PostAsync(resourcePath, new StringContent(json, Encoding.UTF8, "application/json")).ConfigureAwait(false);
            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode) throw new DataServiceRequestException(response, content);
            return content;
        }
    }

    public class DataServiceRequestException : Exception
    {
        public DataServiceRequestException(HttpResponseMessage response, string content)
            : base(ErrorText(content) ?? response.ReasonPhrase)
        {
            Response = response;
            ResponseContent = content;
        }

        public HttpResponseMessage Response { get; }
        public string ResponseContent { get; }

        internal static string ErrorText(string content)
        {
            try
            {
                var t = JToken.Parse(content);
                return (string)(t["ExceptionMessage"] ?? t["Message"] ?? t["error"]);
            }
            catch (Exception) { return string.IsNullOrWhiteSpace(content) ? null : content; }
        }
    }

    public class SaveOptions
    {
        public string ResourceName { get; set; } = "SaveChanges";
        public object Tag { get; set; }
    }

    public class KeyMapping
    {
        public string EntityTypeName { get; set; }
        public object TempValue { get; set; }
        public object RealValue { get; set; }
    }

    public class SaveResult
    {
        public SaveResult(List<IEntity> entities, List<KeyMapping> keyMappings) { Entities = entities; KeyMappings = keyMappings; }
        public List<IEntity> Entities { get; }
        public List<KeyMapping> KeyMappings { get; }
    }

    public class EntityError
    {
        public string ErrorName { get; set; }
        public string EntityTypeName { get; set; }
        public object[] KeyValues { get; set; }
        public string PropertyName { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class SaveException : Exception
    {
        public SaveException(string message, IEnumerable<EntityError> entityErrors = null, Exception inner = null) : base(message, inner)
        {
            EntityErrors = (entityErrors ?? Enumerable.Empty<EntityError>()).ToList();
        }

        public IReadOnlyList<EntityError> EntityErrors { get; }
    }

    public class EntityManager
    {
        readonly Dictionary<EntityKey, IEntity> _cache = new Dictionary<EntityKey, IEntity>();
        readonly List<IEntity> _unkeyed = new List<IEntity>();
        long _nextTempId = -1;

        public EntityManager(string serviceName)
        {
            DataService = new DataService(serviceName);
            MetadataStore = new MetadataStore();
        }

        public DataService DataService { get; }
        public MetadataStore MetadataStore { get; }

        public event EventHandler<EventArgs> HasChangesChanged;

        public async Task FetchMetadata()
        {
            if (MetadataStore.IsLoaded) return;
            MetadataStore.Load(await DataService.GetAsync("Metadata").ConfigureAwait(false));
        }

        async Task EnsureMetadata()
        {
            try { await FetchMetadata().ConfigureAwait(false); }
            catch (DataServiceRequestException) { /* a service without metadata: names come from the client classes */ }
        }

        public async Task<IEnumerable<T>> ExecuteQuery<T>(EntityQuery<T> query)
        {
            await EnsureMetadata().ConfigureAwait(false);
            var resource = query.ResourceName ?? MetadataStore.GetEntityType(typeof(T)).DefaultResourceName;
            var qs = query.GetQueryString();
            var json = await DataService.GetAsync(resource + (qs.Length > 0 ? "?" + qs : "")).ConfigureAwait(false);
            var token = string.IsNullOrWhiteSpace(json) ? JValue.CreateNull() : ParseJson(json);
            if (token is JObject o && o["Results"] is JArray results) token = results;
            var rows = token is JArray a ? a.ToList() : new List<JToken> { token };
            var refs = new Dictionary<string, object>();
            var list = rows.Select(r => (T)Materialize(r, typeof(T), refs)).ToList();
            FixUpNavigations(refs.Values.OfType<IEntity>());
            return list;
        }

        /// <summary>Runs the query on the entities in the cache (not deleted ones).</summary>
        public IEnumerable<T> ExecuteQueryLocally<T>(EntityQuery<T> query) =>
            query.ApplyTo(AllEntities().OfType<T>().Where(e => ((IEntity)e).EntityAspect.EntityState != EntityState.Deleted)).ToList();

        public IEnumerable<T> GetEntities<T>(EntityState state = EntityState.AllButDetached) where T : IEntity =>
            AllEntities().OfType<T>().Where(e => (e.EntityAspect.EntityState & state) != 0).ToList();

        public IEnumerable<IEntity> GetChanges() => AllEntities().Where(e => (e.EntityAspect.EntityState & EntityState.AnyAddedModifiedOrDeleted) != 0).ToList();

        public bool HasChanges(IEnumerable<Type> entityTypes = null) =>
            GetChanges().Any(e => entityTypes == null || entityTypes.Contains(e.GetType()));

        public T CreateEntity<T>(EntityState state = EntityState.Added) where T : IEntity
        {
            var entity = (T)MetadataStore.GetEntityType(typeof(T)).CreateEntity();
            if (state != EntityState.Detached) AttachEntity(entity, state);
            return entity;
        }

        public IEntity AddEntity(IEntity entity) => AttachEntity(entity, EntityState.Added);

        /// <summary>Puts an entity in the cache in the given state; a new entity with an empty numeric key gets a temporary negative key.</summary>
        public IEntity AttachEntity(IEntity entity, EntityState state = EntityState.Unchanged)
        {
            var aspect = entity.EntityAspect;
            if (aspect.EntityManager != null && aspect.EntityManager != this) throw new InvalidOperationException("The entity belongs to another EntityManager.");
            var type = MetadataStore.GetEntityType(entity.GetType());
            if (state == EntityState.Added && type.KeyProperties.Count == 1)
            {
                var p = entity.GetType().GetProperty(type.KeyProperties[0]);
                var v = p?.GetValue(entity);
                if (p != null && IsNumeric(p.PropertyType) && Convert.ToInt64(v ?? 0L) == 0) p.SetValue(entity, Convert.ChangeType(_nextTempId--, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType));
            }
            aspect.EntityManager = this;
            aspect.LastManager = this;
            aspect.SetState(state);
            if (state == EntityState.Unchanged) aspect.OriginalValuesMap.Clear();
            Register(entity);
            // This stub raises HasChangesChanged on every attach, detach and save, whether or not
            // HasChanges changed; Breeze.Sharp raises it only when HasChanges flips.
            HasChangesChanged?.Invoke(this, EventArgs.Empty);
            return entity;
        }

        public void DetachEntity(IEntity entity)
        {
            var aspect = entity.EntityAspect;
            if (aspect.EntityManager != this) return;
            var key = KeyOf(entity);
            if (key != null && _cache.TryGetValue(key, out var e) && ReferenceEquals(e, entity)) _cache.Remove(key);
            _unkeyed.Remove(entity);
            aspect.EntityManager = null;
            aspect.SetState(EntityState.Detached);
            HasChangesChanged?.Invoke(this, EventArgs.Empty);
        }

        public void RejectChanges()
        {
            foreach (var e in GetChanges()) e.EntityAspect.RejectChanges();
        }

        public void AcceptChanges()
        {
            foreach (var e in GetChanges()) e.EntityAspect.AcceptChanges();
        }

        public void Clear()
        {
            foreach (var e in AllEntities())
            {
                e.EntityAspect.EntityManager = null;
                e.EntityAspect.SetState(EntityState.Detached);
            }
            _cache.Clear();
            _unkeyed.Clear();
        }

        public IEntity GetEntityByKey(EntityKey key) => _cache.TryGetValue(key, out var e) ? e : null;

        public T GetEntityByKey<T>(params object[] values) where T : IEntity =>
            (T)GetEntityByKey(new EntityKey(MetadataStore.GetEntityType(typeof(T)), values));

        /// <summary>Sends the added, modified and deleted entities (all, or the given ones) in one save bundle.</summary>
        public async Task<SaveResult> SaveChanges(IEnumerable<IEntity> entities = null, SaveOptions options = null)
        {
            await EnsureMetadata().ConfigureAwait(false);
            // The entities are not validated before the bundle is sent here; Breeze.Sharp
            // validates them on save by default and throws a SaveException when any has errors.
            var changes = (entities ?? GetChanges()).Where(e => (e.EntityAspect.EntityState & EntityState.AnyAddedModifiedOrDeleted) != 0).ToList();
            if (changes.Count == 0) return new SaveResult(new List<IEntity>(), new List<KeyMapping>());
            var bundle = new JObject
            {
                ["entities"] = new JArray(changes.Select(ToSaveJson)),
                ["saveOptions"] = new JObject(),
            };
            string json;
            try
            {
                json = await DataService.PostAsync((options ?? new SaveOptions()).ResourceName, bundle.ToString(Formatting.None)).ConfigureAwait(false);
            }
            catch (DataServiceRequestException ex)
            {
                throw new SaveException(ex.Message, EntityErrorsOf(ex.ResponseContent), ex);
            }
            var result = (JObject)ParseJson(json);
            var errors = EntityErrorsOf(json).ToList();
            if (errors.Count > 0) throw new SaveException(string.Join("; ", errors.Select(e => e.ErrorMessage)), errors);

            var mappings = ((result["KeyMappings"] as JArray) ?? new JArray()).Select(m => new KeyMapping
            {
                EntityTypeName = (string)m["EntityTypeName"],
                TempValue = ((JValue)m["TempValue"]).Value,
                RealValue = ((JValue)m["RealValue"]).Value,
            }).ToList();
            ApplyKeyMappings(changes, mappings);
            foreach (var e in changes) e.EntityAspect.AcceptChanges();
            var refs = new Dictionary<string, object>();
            var saved = ((result["Entities"] as JArray) ?? new JArray())
                .Select(t => Materialize(t, typeof(IEntity), refs, overwrite: true)).OfType<IEntity>().ToList();
            FixUpNavigations(saved);
            HasChangesChanged?.Invoke(this, EventArgs.Empty);
            return new SaveResult(saved, mappings);
        }

        /// <summary>Parses JSON keeping date strings as strings (converted later to the property's type).</summary>
        static JToken ParseJson(string json)
        {
            using (var reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None })
                return JToken.Load(reader);
        }

        static IEnumerable<EntityError> EntityErrorsOf(string json)
        {
            JToken t;
            try { t = JToken.Parse(json); } catch (Exception) { yield break; }
            if (!(t is JObject o) || !(o["Errors"] is JArray errors)) yield break;
            foreach (var e in errors)
                yield return new EntityError
                {
                    ErrorName = (string)e["ErrorName"],
                    EntityTypeName = (string)e["EntityTypeName"],
                    PropertyName = (string)e["PropertyName"],
                    ErrorMessage = (string)e["ErrorMessage"],
                    KeyValues = (e["KeyValues"] as JArray)?.Select(v => ((JValue)v).Value).ToArray(),
                };
        }

        JObject ToSaveJson(IEntity entity)
        {
            var aspect = entity.EntityAspect;
            var type = MetadataStore.GetEntityType(entity.GetType());
            var o = new JObject();
            foreach (var p in type.DataProperties) o[p.Name] = p.GetValue(entity) == null ? JValue.CreateNull() : JToken.FromObject(p.GetValue(entity));
            var meta = new JObject
            {
                ["entityTypeName"] = type.ServerTypeName,
                ["defaultResourceName"] = type.DefaultResourceName,
                ["entityState"] = aspect.EntityState.ToString(),
                ["originalValuesMap"] = new JObject(aspect.OriginalValuesMap.Select(kv => new JProperty(kv.Key, kv.Value == null ? JValue.CreateNull() : JToken.FromObject(kv.Value)))),
            };
            var keyProp = type.KeyProperties.Count == 1 ? entity.GetType().GetProperty(type.KeyProperties[0]) : null;
            if (aspect.EntityState == EntityState.Added && keyProp != null && IsNumeric(keyProp.PropertyType) && type.KeyIsIdentity)
                meta["autoGeneratedKey"] = new JObject { ["propertyName"] = keyProp.Name, ["autoGeneratedKeyType"] = "Identity" };
            o["entityAspect"] = meta;
            return o;
        }

        /// <summary>Replaces temporary keys by the real ones, in the saved entities and in the foreign keys of all cached entities.</summary>
        void ApplyKeyMappings(List<IEntity> saved, List<KeyMapping> mappings)
        {
            foreach (var m in mappings)
            {
                // "AppModel.Company.ComFolder" or "ComFolder:#AppModel.Company"
                var typeName = m.EntityTypeName ?? "";
                var shortName = typeName.Contains(":#") ? typeName.Substring(0, typeName.IndexOf(":#", StringComparison.Ordinal)) : typeName.Split('.').Last();
                var temp = Text(m.TempValue);
                var entity = saved.FirstOrDefault(e => e.GetType().Name == shortName && Text(KeyValue(e)) == temp);
                if (entity == null) continue;
                var type = MetadataStore.GetEntityType(entity.GetType());
                var keyName = type.KeyProperties[0];
                var oldKey = KeyOf(entity);
                if (oldKey != null) _cache.Remove(oldKey);
                var keyProp = entity.GetType().GetProperty(keyName);
                keyProp.SetValue(entity, To(m.RealValue, keyProp.PropertyType));
                Register(entity);
                foreach (var other in AllEntities())
                {
                    foreach (var fk in other.GetType().GetProperties().Where(p => p.Name.EndsWith(keyName) && p.CanWrite && EntityType.IsData(p.PropertyType)))
                    {
                        if (ReferencesType(other.GetType(), fk.Name, keyName, type.Name) && Text(fk.GetValue(other)) == temp)
                            fk.SetValue(other, To(m.RealValue, fk.PropertyType));
                    }
                }
            }
        }

        static string Text(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);

        static object To(object value, Type type) =>
            value == null ? null : Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);

        /// <summary>True where property fkName of type owner holds the key of entity type typeName (its navigation is of that type, or its name is the type name plus the key name).</summary>
        static bool ReferencesType(Type owner, string fkName, string keyName, string typeName)
        {
            if (fkName == typeName + keyName) return true;
            var nav = owner.GetProperty(fkName.Substring(0, fkName.Length - keyName.Length));
            return nav != null && nav.PropertyType.Name == typeName;
        }

        IEnumerable<IEntity> AllEntities() => _cache.Values.Concat(_unkeyed).ToList();

        void Register(IEntity entity)
        {
            var key = KeyOf(entity);
            if (key == null) { if (!_unkeyed.Contains(entity)) _unkeyed.Add(entity); return; }
            _unkeyed.Remove(entity);
            _cache[key] = entity;
        }

        object KeyValue(IEntity e)
        {
            var type = MetadataStore.GetEntityType(e.GetType());
            return type.KeyProperties.Count == 0 ? null : e.GetType().GetProperty(type.KeyProperties[0])?.GetValue(e);
        }

        EntityKey KeyOf(IEntity e)
        {
            var type = MetadataStore.GetEntityType(e.GetType());
            if (type.KeyProperties.Count == 0) return null;
            var values = type.KeyProperties.Select(k => e.GetType().GetProperty(k)?.GetValue(e)).ToArray();
            return values.Any(v => v == null) ? null : new EntityKey(type, values);
        }

        static bool IsNumeric(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t == typeof(long) || t == typeof(int) || t == typeof(short) || t == typeof(byte);
        }

        /// <summary>Turns one JSON value of a response into a client object: entities are merged into the cache (unchanged
        /// cached entities take the server values; changed ones keep theirs unless overwrite), other types are deserialized.</summary>
        object Materialize(JToken token, Type target, Dictionary<string, object> refs, bool overwrite = false)
        {
            if (token == null || token.Type == JTokenType.Null) return null;
            if (token is JObject jo && jo["$ref"] != null) return refs.TryGetValue((string)jo["$ref"], out var r) ? r : null;
            var clrType = ResolveType(token as JObject, target);
            if (!(token is JObject o) || !typeof(IEntity).IsAssignableFrom(clrType))
            {
                var serializer = JsonSerializer.Create(new JsonSerializerSettings { PreserveReferencesHandling = PreserveReferencesHandling.Objects, DateParseHandling = DateParseHandling.DateTimeOffset });
                var value = token.ToObject(clrType == typeof(IEntity) ? typeof(object) : clrType, serializer);
                if (token is JObject withId && withId["$id"] != null) refs[(string)withId["$id"]] = value;
                return value;
            }

            var fresh = (IEntity)Activator.CreateInstance(clrType, true);
            var props = clrType.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0).ToDictionary(p => p.Name);
            var data = new Dictionary<string, object>();
            foreach (var jp in o.Properties())
            {
                if (jp.Name.StartsWith("$") || !props.TryGetValue(jp.Name, out var p) || !EntityType.IsData(p.PropertyType)) continue;
                data[jp.Name] = jp.Value.Type == JTokenType.Null ? null : jp.Value.ToObject(p.PropertyType);
            }
            foreach (var kv in data) fresh.EntityAspect.Values[kv.Key] = kv.Value;

            var key = KeyOf(fresh);
            IEntity entity = fresh;
            if (key != null && _cache.TryGetValue(key, out var existing))
            {
                entity = existing;
                var state = existing.EntityAspect.EntityState;
                if (state == EntityState.Unchanged || overwrite)
                {
                    foreach (var kv in data) existing.EntityAspect.Values[kv.Key] = kv.Value;
                    if (overwrite) existing.EntityAspect.AcceptChanges();
                    (existing as BaseEntity)?.RaiseAllChanged();
                }
            }
            else
            {
                AttachEntity(fresh, EntityState.Unchanged);
            }
            if (o["$id"] != null) refs[(string)o["$id"]] = entity;

            foreach (var jp in o.Properties())
            {
                if (jp.Name.StartsWith("$") || !props.TryGetValue(jp.Name, out var p) || EntityType.IsData(p.PropertyType)) continue;
                if (typeof(IEntity).IsAssignableFrom(p.PropertyType))
                {
                    var related = Materialize(jp.Value, p.PropertyType, refs, overwrite);
                    if (related != null) entity.EntityAspect.Values[p.Name] = related;
                }
                else if (p.GetValue(entity) is INavigationSet set && jp.Value is JArray items)
                {
                    var itemType = p.PropertyType.GetGenericArguments().FirstOrDefault() ?? typeof(IEntity);
                    foreach (var item in items)
                    {
                        var child = Materialize(item, itemType, refs, overwrite);
                        if (child != null) set.AddFromServer(child);
                    }
                }
            }
            return entity;
        }

        Type ResolveType(JObject o, Type target)
        {
            var typeName = (string)o?["$type"];
            if (typeName == null) return target;
            var shortName = typeName.Split(',')[0].Split('.').Last();
            if (target.Name == shortName) return target;
            var candidates = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .Where(t => t.Name == shortName && target.IsAssignableFrom(t) && !t.IsAbstract).ToList();
            return candidates.FirstOrDefault(t => t.Namespace == target.Namespace) ?? candidates.FirstOrDefault() ?? target;
        }

        /// <summary>Sets navigations from foreign keys to entities in the cache: a reference X from XId / XSid (or the
        /// key name of X's type), and a collection of Y from the Y entities whose foreign key names this entity.</summary>
        void FixUpNavigations(IEnumerable<IEntity> entities)
        {
            var all = AllEntities();
            foreach (var e in entities.Distinct().ToList())
            {
                var type = e.GetType();
                foreach (var nav in type.GetProperties().Where(p => p.GetIndexParameters().Length == 0))
                {
                    if (typeof(IEntity).IsAssignableFrom(nav.PropertyType))
                    {
                        if (e.EntityAspect.Values.TryGetValue(nav.Name, out var cur) && cur != null) continue;
                        var relatedType = MetadataStore.GetEntityType(nav.PropertyType);
                        if (relatedType.KeyProperties.Count != 1) continue;
                        var fk = type.GetProperty(nav.Name + relatedType.KeyProperties[0]) ?? type.GetProperty(nav.Name + "Id") ?? type.GetProperty(nav.Name + "Sid");
                        var fkValue = fk?.GetValue(e);
                        if (fkValue == null) continue;
                        var target = GetEntityByKey(new EntityKey(relatedType, Convert.ChangeType(fkValue, Nullable.GetUnderlyingType(relatedType.ClrType.GetProperty(relatedType.KeyProperties[0]).PropertyType) ?? relatedType.ClrType.GetProperty(relatedType.KeyProperties[0]).PropertyType, CultureInfo.InvariantCulture)));
                        if (target != null) e.EntityAspect.Values[nav.Name] = target;
                    }
                    else if (typeof(INavigationSet).IsAssignableFrom(nav.PropertyType))
                    {
                        var ownType = MetadataStore.GetEntityType(type);
                        if (ownType.KeyProperties.Count != 1) continue;
                        var itemType = nav.PropertyType.GetGenericArguments()[0];
                        var fkProp = itemType.GetProperty(type.Name + ownType.KeyProperties[0]);
                        if (fkProp == null) continue;
                        var ownKey = KeyValue(e);
                        var set = (INavigationSet)nav.GetValue(e);
                        foreach (var child in all.Where(c => itemType.IsInstanceOfType(c) && c.EntityAspect.EntityState != EntityState.Deleted && Equals(Convert.ToString(fkProp.GetValue(c)), Convert.ToString(ownKey))))
                            set.AddFromServer(child);
                    }
                }
            }
        }
    }
}

namespace Breeze.Sharp.Core
{
    /// <summary>Holds the namespace the client imports; the client uses none of its types.</summary>
    internal static class NamespaceHolder { }
}

namespace Breeze.Core
{
    /// <summary>Holds the namespace the client imports (the real one is the Breeze.Core assembly); the client uses none of its types.</summary>
    internal static class NamespaceHolder { }
}
