// Stand-in for the Z.EntityFramework.Plus.EF6 package: batch Delete() and Update(x => new T {...})
// on a query, done through Entity Framework 6 (Z.EntityFramework.Extensions' BulkRunner).
using System;
using System.Linq;
using System.Linq.Expressions;
using Z.EntityFramework.Extensions;

namespace Z.EntityFramework.Plus
{
    public static class BatchExtensions
    {
        /// <summary>Deletes the rows of the query; returns how many.</summary>
        public static int Delete<T>(this IQueryable<T> query) where T : class
        {
            return BulkRunner.DeleteFromQuery(query, null);
        }

        /// <summary>Sets, on every row of the query, the members the factory assigns; returns how many rows.</summary>
        public static int Update<T>(this IQueryable<T> query, Expression<Func<T, T>> updateFactory) where T : class
        {
            return BulkRunner.UpdateFromQuery(query, updateFactory, null);
        }
    }
}
