/*
 * Calls a table-valued SQL function from a parameter object. Each property of TParams that has a
 * FunctionOrder attribute becomes one SQL parameter, placed by that number, named by its Name
 * attribute or the property name, and given a SqlDbType only when a ParameterType attribute sets
 * one. The function name and row type are fixed at construction, and the rows are cast to IdClass.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using AppModel.Company;
using AppUow.Helpers;

namespace AppUow.Company
{
    /// <summary>
    /// A table-valued SQL function of the database, called with the properties of a parameter
    /// object (TParams) in their FunctionOrder. Its rows carry an Id.
    /// </summary>
    public class TableValueFunction<TParams>
    {
        private readonly DbContext _context;
        private readonly string _functionName;
        private readonly Type _returnType;

        public TableValueFunction(DbContext context, string functionName, Type returnType)
        {
            _context = context;
            _functionName = functionName;
            _returnType = returnType;
        }

        /// <summary>Runs "SELECT * FROM [dbo].[function](@p1, ...)" with the parameters as SQL parameters.</summary>
        public IEnumerable<IdClass> ExecuteFunction(TParams parameters)
        {
            // Properties without FunctionOrder are skipped, so they never reach the SQL.
            var arguments = typeof(TParams).GetProperties()
                .Select(p => new
                {
                    Property = p,
                    Order = ((CodeFunctionAttributes.FunctionOrderAttribute)Attribute.GetCustomAttribute(p, typeof(CodeFunctionAttributes.FunctionOrderAttribute)))?.Order,
                    Name = ((CodeFunctionAttributes.NameAttribute)Attribute.GetCustomAttribute(p, typeof(CodeFunctionAttributes.NameAttribute)))?.Name ?? p.Name,
                    Type = ((CodeFunctionAttributes.ParameterTypeAttribute)Attribute.GetCustomAttribute(p, typeof(CodeFunctionAttributes.ParameterTypeAttribute)))?.Type,
                })
                .Where(a => a.Order != null)
                .OrderBy(a => a.Order)
                .ToList();

            var sqlParameters = arguments.Select(a =>
            {
                // A null property value becomes DBNull.Value so the argument is passed as SQL
                // NULL.
                var sqlParameter = new SqlParameter("@" + a.Name, a.Property.GetValue(parameters) ?? DBNull.Value);
                if (a.Type != null)
                    sqlParameter.SqlDbType = a.Type.Value;
                return (object)sqlParameter;
            }).ToArray();

            // For example, From with order 1 and To with order 2 give "SELECT * FROM
            // [dbo].[fn](@From, @To)".
            var sql = "SELECT * FROM [dbo].[" + _functionName + "](" + string.Join(", ", arguments.Select(a => "@" + a.Name)) + ")";
            // The query runs when the result is enumerated. The cast throws there unless
            // _returnType derives from IdClass.
            return _context.Database.SqlQuery(_returnType, sql, sqlParameters).Cast<IdClass>();
        }
    }
}
