// Stand-in for the Z.EntityFramework.Extensions package: does the bulk work through Entity
// Framework 6 on a second context that shares the caller's model, connection and transaction, so
// the rows go straight to the database without saving what else the caller's context holds.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Z.BulkOperations;

namespace Z.EntityFramework.Extensions
{
    public static class BulkRunner
    {
        /// <summary>The context the query of an IQueryable runs on.</summary>
        public static ObjectContext ContextOf<T>(IQueryable<T> query)
        {
            var objectQuery = query as ObjectQuery;
            if (objectQuery == null)
            {
                // A DbQuery<T> holds an internal query that holds the ObjectQuery.
                var internalQuery = query.GetType().GetProperty("InternalQuery", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(query);
                objectQuery = internalQuery?.GetType().GetProperty("ObjectQuery", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(internalQuery) as ObjectQuery;
            }

            if (objectQuery == null)
                throw new NotSupportedException("The query does not come from an Entity Framework context.");
            return objectQuery.Context;
        }

        /// <summary>Runs <paramref name="work"/> on a fresh context over the same model, connection and transaction.</summary>
        public static int Run(ObjectContext objectContext, BulkOperation options, Func<DbContext, int> work)
        {
            var connection = (EntityConnection)objectContext.Connection;
            var entityConnection = new EntityConnection(objectContext.MetadataWorkspace, connection.StoreConnection, false);
            var bulkObjectContext = new ObjectContext(entityConnection, true) { DefaultContainerName = objectContext.DefaultContainerName };
            using (var bulkContext = new DbContext(bulkObjectContext, true))
            {
                bulkContext.Configuration.AutoDetectChangesEnabled = false;
                bulkContext.Configuration.ValidateOnSaveEnabled = false;
                bulkContext.Configuration.ProxyCreationEnabled = false;
                bulkContext.Configuration.LazyLoadingEnabled = false;
                bulkContext.Database.CommandTimeout = options != null && options.BatchTimeout > 0 ? options.BatchTimeout : objectContext.CommandTimeout;
                if (connection.CurrentTransaction != null)
                    bulkContext.Database.UseTransaction(connection.CurrentTransaction.StoreTransaction);
                return work(bulkContext);
            }
        }

        public static int Write<T>(DbContext context, IEnumerable<T> entities, EntityState state, BulkOperation options) where T : class
        {
            return Write(((IObjectContextAdapter)context).ObjectContext, entities, state, options);
        }

        /// <summary>Writes the entities in the given state, BatchSize rows per SaveChanges.</summary>
        public static int Write<T>(ObjectContext context, IEnumerable<T> entities, EntityState state, BulkOperation options) where T : class
        {
            // A query is read untracked, so rows the caller's context already holds come fresh.
            var list = entities is IQueryable<T> query ? QueryableExtensions.AsNoTracking(query).ToList() : entities.ToList();
            if (list.Count == 0)
                return 0;

            return Run(context, options, bulkContext =>
            {
                var batchSize = options != null && options.BatchSize > 0 ? options.BatchSize : list.Count;
                var written = 0;
                for (var start = 0; start < list.Count; start += batchSize)
                {
                    var pairs = list.Skip(start).Take(batchSize).Select(e => new { Source = e, Copy = CopyOf(bulkContext, e) }).ToList();
                    foreach (var pair in pairs)
                    {
                        if (state == EntityState.Added)
                        {
                            bulkContext.Set(pair.Copy.GetType()).Add(pair.Copy);
                            continue;
                        }

                        var entry = bulkContext.Entry(pair.Copy);
                        entry.State = state;
                        // Rows are written by key alone, as bulk writes do: the concurrency
                        // columns are matched against the row as it stands, and a row already
                        // gone is left out.
                        var tokens = ConcurrencyNames(bulkContext, pair.Copy.GetType());
                        // When the type has no concurrency column, a row that is already gone
                        // still makes SaveChanges throw DbUpdateConcurrencyException, because
                        // Entity Framework sees no affected row. A bulk update or delete in the
                        // package would just match no row.
                        if (tokens.Count == 0)
                            continue;
                        var current = entry.GetDatabaseValues();
                        if (current == null)
                        {
                            entry.State = EntityState.Detached;
                            continue;
                        }

                        foreach (var token in tokens)
                            entry.Property(token).OriginalValue = current[token];
                    }

                    written += bulkContext.SaveChanges();

                    // Keys and row versions the database made go back to the caller's entities.
                    if (state != EntityState.Deleted)
                    {
                        foreach (var pair in pairs)
                            CopyScalars(bulkContext, pair.Copy, pair.Source);
                    }

                    foreach (var pair in pairs)
                        bulkContext.Entry(pair.Copy).State = EntityState.Detached;
                }

                return written;
            });
        }

        /// <summary>Loads the rows of the query and deletes them.</summary>
        public static int DeleteFromQuery<T>(IQueryable<T> query, BulkOperation options) where T : class
        {
            var context = ContextOf(query);
            return Write(context, QueryableExtensions.AsNoTracking(query).ToList(), EntityState.Deleted, options);
        }

        /// <summary>Loads the rows of the query and sets the members that <paramref name="updateFactory"/> assigns.</summary>
        public static int UpdateFromQuery<T>(IQueryable<T> query, Expression<Func<T, T>> updateFactory, BulkOperation options) where T : class
        {
            // The package turns the factory into one SQL UPDATE run in the database. This stub
            // runs the compiled factory on each loaded row in memory and writes back only the
            // members it assigns.
            if (!(updateFactory.Body is MemberInitExpression init))
                throw new ArgumentException("The update must be written as x => new T { ... }.", nameof(updateFactory));
            var members = init.Bindings.Select(b => b.Member.Name).ToList();
            var compute = updateFactory.Compile();
            var context = ContextOf(query);
            var rows = QueryableExtensions.AsNoTracking(query).ToList();
            if (rows.Count == 0)
                return 0;

            // BatchSize is not used here: every row goes in a single SaveChanges, and only
            // BatchTimeout reaches the command.
            return Run(context, options, bulkContext =>
            {
                foreach (var row in rows)
                {
                    var values = compute(row);
                    bulkContext.Set(ObjectContext.GetObjectType(row.GetType())).Attach(row);
                    var entry = bulkContext.Entry(row);
                    foreach (var member in members)
                    {
                        var property = row.GetType().GetProperty(member);
                        property.SetValue(row, property.GetValue(values));
                        entry.Property(member).IsModified = true;
                    }
                }

                return bulkContext.SaveChanges();
            });
        }

        /// <summary>A plain, untracked copy of the entity's mapped scalar values.</summary>
        private static object CopyOf(DbContext bulkContext, object entity)
        {
            var type = ObjectContext.GetObjectType(entity.GetType());
            var copy = Activator.CreateInstance(type);
            foreach (var name in ScalarNames(bulkContext, type))
            {
                var property = type.GetProperty(name);
                property.SetValue(copy, property.GetValue(entity));
            }

            return copy;
        }

        private static void CopyScalars(DbContext bulkContext, object from, object to)
        {
            var type = ObjectContext.GetObjectType(to.GetType());
            foreach (var name in ScalarNames(bulkContext, type))
            {
                var property = type.GetProperty(name);
                if (property.CanWrite)
                    property.SetValue(to, property.GetValue(from));
            }
        }

        private static List<string> ConcurrencyNames(DbContext bulkContext, Type type)
        {
            var workspace = ((IObjectContextAdapter)bulkContext).ObjectContext.MetadataWorkspace;
            var oType = workspace.GetItems<EntityType>(DataSpace.OSpace)
                .First(t => ((ObjectItemCollection)workspace.GetItemCollection(DataSpace.OSpace)).GetClrType(t) == type);
            var cType = (EntityType)workspace.GetEdmSpaceType(oType);
            return cType.Properties.Where(p => p.ConcurrencyMode == ConcurrencyMode.Fixed).Select(p => p.Name).ToList();
        }

        private static IEnumerable<string> ScalarNames(DbContext bulkContext, Type type)
        {
            var workspace = ((IObjectContextAdapter)bulkContext).ObjectContext.MetadataWorkspace;
            workspace.LoadFromAssembly(type.Assembly);
            var oType = workspace.GetItems<EntityType>(DataSpace.OSpace)
                .First(t => ((ObjectItemCollection)workspace.GetItemCollection(DataSpace.OSpace)).GetClrType(t) == type);
            return oType.Properties.Select(p => p.Name);
        }
    }
}
