// Stand-in for the Z.EntityFramework.Extensions package: the bulk extension methods (global
// namespace, as in the package) that the callers use, done through Entity Framework 6 by BulkRunner.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Z.BulkOperations;
using Z.EntityFramework.Extensions;

public static class DbContextBulkExtensions
{
    public static void BulkInsert<T>(this DbContext context, IEnumerable<T> entities) where T : class
    {
        // The package writes rows with SQL bulk copy and does not go through SaveChanges. These
        // methods instead hand the entities to BulkRunner, which saves copies through Entity
        // Framework in batches of BatchSize.
        BulkRunner.Write(context, entities, EntityState.Added, null);
    }

    public static void BulkInsert<T>(this DbContext context, IEnumerable<T> entities, Action<BulkOperation<T>> options) where T : class
    {
        BulkRunner.Write(context, entities, EntityState.Added, Options(options));
    }

    public static void BulkUpdate<T>(this DbContext context, IEnumerable<T> entities) where T : class
    {
        BulkRunner.Write(context, entities, EntityState.Modified, null);
    }

    public static void BulkUpdate<T>(this DbContext context, IEnumerable<T> entities, Action<BulkOperation<T>> options) where T : class
    {
        BulkRunner.Write(context, entities, EntityState.Modified, Options(options));
    }

    public static void BulkDelete<T>(this DbContext context, IEnumerable<T> entities) where T : class
    {
        BulkRunner.Write(context, entities, EntityState.Deleted, null);
    }

    public static void BulkDelete<T>(this DbContext context, IEnumerable<T> entities, Action<BulkOperation<T>> options) where T : class
    {
        BulkRunner.Write(context, entities, EntityState.Deleted, Options(options));
    }

    internal static BulkOperation<T> Options<T>(Action<BulkOperation<T>> options)
    {
        var operation = new BulkOperation<T>();
        options?.Invoke(operation);
        return operation;
    }
}

public static class QueryableBulkExtensions
{
    /// <summary>
    /// The package runs one SQL DELETE in the database without loading rows. This stub loads the
    /// rows first and deletes them through SaveChanges.
    /// </summary>
    public static int DeleteFromQuery<T>(this IQueryable<T> query) where T : class
    {
        return BulkRunner.DeleteFromQuery(query, null);
    }

    public static int DeleteFromQuery<T>(this IQueryable<T> query, Action<BulkOperation<T>> options) where T : class
    {
        return BulkRunner.DeleteFromQuery(query, DbContextBulkExtensions.Options(options));
    }

    public static int UpdateFromQuery<T>(this IQueryable<T> query, Expression<Func<T, T>> updateFactory) where T : class
    {
        return BulkRunner.UpdateFromQuery(query, updateFactory, null);
    }

    public static int UpdateFromQuery<T>(this IQueryable<T> query, Expression<Func<T, T>> updateFactory, Action<BulkOperation<T>> options) where T : class
    {
        return BulkRunner.UpdateFromQuery(query, updateFactory, DbContextBulkExtensions.Options(options));
    }
}
