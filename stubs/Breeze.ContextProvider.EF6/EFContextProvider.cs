// Stand-in for the Breeze.ContextProvider.EF6 package: the Breeze context provider over an Entity
// Framework 6 DbContext. It serves Breeze metadata built from the EF model (the CSDL as JSON) and
// writes save bundles to the context.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Breeze.ContextProvider.EF6
{
    /// <summary>Key names of the entity types the providers have seen, for EFEntityError.</summary>
    public static class EFContextProvider
    {
        internal static readonly ConcurrentDictionary<Type, string[]> KeyNames = new ConcurrentDictionary<Type, string[]>();

        internal static object[] KeyValuesOf(object entity)
        {
            var type = ObjectContext.GetObjectType(entity.GetType());
            if (!KeyNames.TryGetValue(type, out var names))
            {
                names = type.GetProperties().Where(p => p.GetCustomAttribute<KeyAttribute>() != null).Select(p => p.Name).ToArray();
                if (names.Length == 0 && type.GetProperty("Id") != null)
                    names = new[] { "Id" };
            }

            return names.Select(n => type.GetProperty(n)?.GetValue(entity)).ToArray();
        }
    }

    public class EFContextProvider<T> : ContextProvider where T : class, new()
    {
        private T _context;

        /// <summary>The context, made on first use with proxies and lazy loading off, as the data service needs plain entities.</summary>
        public T Context
        {
            get
            {
                if (_context == null)
                {
                    _context = CreateContext();
                    if (_context is DbContext dbContext)
                    {
                        dbContext.Configuration.ProxyCreationEnabled = false;
                        dbContext.Configuration.LazyLoadingEnabled = false;
                    }
                }

                return _context;
            }
        }

        protected virtual T CreateContext()
        {
            return new T();
        }

        private DbContext DbContext => (DbContext)(object)Context;

        private ObjectContext ObjectContext => ((IObjectContextAdapter)DbContext).ObjectContext;

        protected override bool OpenDbConnection()
        {
            var connection = DbContext.Database.Connection;
            if (connection.State == ConnectionState.Open)
                return false;
            connection.Open();
            return true;
        }

        protected override void CloseDbConnection()
        {
            DbContext.Database.Connection.Close();
        }

        protected override void RunInDbTransaction(Action save, TransactionSettings transactionSettings)
        {
            using (var transaction = DbContext.Database.BeginTransaction((IsolationLevel)Enum.Parse(typeof(IsolationLevel), transactionSettings.IsolationLevel.ToString())))
            {
                save();
                transaction.Commit();
            }
        }

        #region metadata

        /// <summary>
        /// The conceptual schema of the EF model as JSON ({"schema": {...}}), property names with
        /// the first letter in lower case, plus "cSpaceOSpaceMapping": the pairs of conceptual and
        /// CLR type names, which Breeze clients use to name the types.
        /// </summary>
        protected override string BuildJsonMetadata()
        {
            XDocument edmx;
            using (var stream = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(stream))
                    EdmxWriter.WriteEdmx(DbContext, writer);
                stream.Position = 0;
                edmx = XDocument.Load(stream);
            }

            var edmxNs = edmx.Root.Name.Namespace;
            var schema = edmx.Root.Element(edmxNs + "Runtime").Element(edmxNs + "ConceptualModels").Elements().First();

            var mapping = CSpaceToClrTypes().Select(p => new[] { p.Key.FullName, p.Value.FullName }).ToList();
            schema.SetAttributeValue("CSpaceOSpaceMapping", JsonConvert.SerializeObject(mapping));

            var json = JObject.Parse(JsonConvert.SerializeXNode(schema));
            return ((JObject)FixPropertyNames(json)).ToString(Newtonsoft.Json.Formatting.None);
        }

        private static JToken FixPropertyNames(JToken token)
        {
            if (token is JObject obj)
            {
                var result = new JObject();
                foreach (var property in obj.Properties())
                {
                    var name = property.Name.TrimStart('@');
                    if (name.Length > 0 && name[0] != '#')
                        name = char.ToLowerInvariant(name[0]) + name.Substring(1);
                    result[name] = FixPropertyNames(property.Value);
                }

                return result;
            }

            if (token is JArray array)
                return new JArray(array.Select(FixPropertyNames));
            return token.DeepClone();
        }

        /// <summary>Conceptual entity and complex types with their CLR types.</summary>
        private Dictionary<StructuralType, Type> CSpaceToClrTypes()
        {
            var workspace = ObjectContext.MetadataWorkspace;
            foreach (var assembly in ModelAssemblies())
                workspace.LoadFromAssembly(assembly);

            var objectItems = (ObjectItemCollection)workspace.GetItemCollection(DataSpace.OSpace);
            var result = new Dictionary<StructuralType, Type>();
            foreach (var cType in workspace.GetItems<StructuralType>(DataSpace.CSpace).Where(t => t is EntityType || t is ComplexType))
            {
                if (workspace.TryGetObjectSpaceType(cType, out var oType))
                    result[cType] = objectItems.GetClrType((StructuralType)oType);
            }

            return result;
        }

        private IEnumerable<Assembly> ModelAssemblies()
        {
            return typeof(T).GetProperties()
                .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>))
                .Select(p => p.PropertyType.GetGenericArguments()[0].Assembly)
                .Concat(new[] { typeof(T).Assembly })
                .Distinct();
        }

        #endregion

        #region save

        private Dictionary<string, Type> _entityTypes;

        protected override Type LookupEntityType(string entityTypeName)
        {
            if (_entityTypes == null)
                _entityTypes = CSpaceToClrTypes().Values.Distinct().ToDictionary(t => t.FullName);

            // "ComFolder:#AppModel.Company" names AppModel.Company.ComFolder.
            var parts = entityTypeName.Split(new[] { ":#" }, StringSplitOptions.None);
            var fullName = parts.Length == 2 ? parts[1] + "." + parts[0] : entityTypeName;
            if (_entityTypes.TryGetValue(fullName, out var type))
                return type;
            throw new ArgumentException("Unable to locate type: " + entityTypeName);
        }

        protected override List<KeyMapping> SaveChangesCore(Dictionary<Type, List<EntityInfo>> saveMap)
        {
            var infos = saveMap.SelectMany(p => p.Value).ToList();
            var trackedAs = new Dictionary<EntityInfo, object>();

            foreach (var info in infos)
            {
                var entity = info.Entity;
                var type = entity.GetType();
                RememberKeyNames(type);
                var set = DbContext.Set(type);

                if (info.EntityState == EntityState.Added)
                {
                    set.Add(entity);
                    continue;
                }

                if (info.EntityState == EntityState.Detached)
                    continue;

                // An entity the hooks already loaded into the context takes the client's values.
                var tracked = FindTracked(type, entity);
                if (tracked != null && !ReferenceEquals(tracked, entity))
                {
                    DbContext.Entry(tracked).CurrentValues.SetValues(entity);
                    trackedAs[info] = tracked;
                    entity = tracked;
                }
                else if (tracked == null)
                {
                    set.Attach(entity);
                }

                var entry = DbContext.Entry(entity);
                switch (info.EntityState)
                {
                    case EntityState.Modified:
                        // Only the properties the client changed are written; with none named the whole row is.
                        var changed = info.OriginalValuesMap?.Keys.Where(name => entry.CurrentValues.PropertyNames.Contains(name)).ToList() ?? new List<string>();
                        var wasTracked = tracked != null && ReferenceEquals(tracked, entity) && entry.State == System.Data.Entity.EntityState.Modified;
                        if (!wasTracked)
                            entry.State = System.Data.Entity.EntityState.Unchanged;
                        foreach (var name in changed)
                        {
                            if (!IsKey(type, name))
                                entry.Property(name).IsModified = true;
                        }

                        if (entry.State != System.Data.Entity.EntityState.Modified)
                            entry.State = System.Data.Entity.EntityState.Modified;
                        break;
                    case EntityState.Deleted:
                        entry.State = System.Data.Entity.EntityState.Deleted;
                        break;
                    case EntityState.Unchanged:
                        entry.State = System.Data.Entity.EntityState.Unchanged;
                        break;
                }
            }

            try
            {
                DbContext.SaveChanges();
            }
            catch (DbEntityValidationException e)
            {
                var errors = e.EntityValidationErrors.SelectMany(r => r.ValidationErrors.Select(v => new EntityError
                {
                    ErrorName = "ValidationError",
                    EntityTypeName = ObjectContext.GetObjectType(r.Entry.Entity.GetType()).FullName,
                    KeyValues = EFContextProvider.KeyValuesOf(r.Entry.Entity),
                    PropertyName = v.PropertyName,
                    ErrorMessage = v.ErrorMessage,
                }));
                throw new EntityErrorsException(e.Message, errors);
            }

            foreach (var pair in trackedAs)
                pair.Key.Entity = pair.Value;

            var keyMappings = new List<KeyMapping>();
            foreach (var info in infos.Where(i => i.EntityState == EntityState.Added && i.AutoGeneratedKey != null && i.AutoGeneratedKey.AutoGeneratedKeyType != AutoGeneratedKeyType.None))
            {
                var key = info.AutoGeneratedKey;
                key.RealValue = info.Entity.GetType().GetProperty(key.PropertyName).GetValue(info.Entity);
                keyMappings.Add(new KeyMapping
                {
                    EntityTypeName = info.Entity.GetType().FullName,
                    TempValue = key.TempValue,
                    RealValue = key.RealValue,
                });
            }

            return keyMappings;
        }

        private void RememberKeyNames(Type type)
        {
            EFContextProvider.KeyNames.GetOrAdd(type, t => EntitySetOf(t).ElementType.KeyMembers.Select(m => m.Name).ToArray());
        }

        private bool IsKey(Type type, string name)
        {
            return EFContextProvider.KeyNames.TryGetValue(type, out var names) && names.Contains(name);
        }

        private EntitySet EntitySetOf(Type type)
        {
            var workspace = ObjectContext.MetadataWorkspace;
            var cType = CSpaceToClrTypes().First(p => p.Value == type).Key;
            var root = (EntityTypeBase)cType;
            while (root.BaseType != null)
                root = (EntityTypeBase)root.BaseType;
            return workspace.GetItems<EntityContainer>(DataSpace.CSpace)
                .SelectMany(c => c.BaseEntitySets.OfType<EntitySet>())
                .First(s => s.ElementType == root);
        }

        private object FindTracked(Type type, object entity)
        {
            var set = EntitySetOf(type);
            var key = ObjectContext.CreateEntityKey(set.EntityContainer.Name + "." + set.Name, entity);
            return ObjectContext.ObjectStateManager.TryGetObjectStateEntry(key, out var entry) ? entry.Entity : null;
        }

        #endregion
    }
}
