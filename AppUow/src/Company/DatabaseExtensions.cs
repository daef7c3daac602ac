using System.Data;
using System.Data.Entity;

namespace AppUow.Company
{
    public static class DatabaseExtensions
    {
        /// <summary>
        /// Runs the SQL on the context's connection, inside its current transaction if it has one,
        /// and returns the first column of the first row.
        /// </summary>
        public static object ExecuteScalar(this Database database, string sql)
        {
            var connection = database.Connection;
            var opened = connection.State != ConnectionState.Open;
            if (opened)
                connection.Open();
            try
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    if (database.CommandTimeout.HasValue)
                        command.CommandTimeout = database.CommandTimeout.Value;
                    if (database.CurrentTransaction != null)
                        command.Transaction = database.CurrentTransaction.UnderlyingTransaction;
                    return command.ExecuteScalar();
                }
            }
            finally
            {
                if (opened)
                    connection.Close();
            }
        }
    }
}
