/*
 * Describes the six arguments of the two name free-text search functions that CompanyDbContext
 * exposes as TableValueFunction properties. Attributes from Helpers.CodeFunctionAttributes give
 * each property a position from 1 to 6, a camel-case parameter name and a SQL Server type.
 */
using System;
using System.Data;
using System.Data.Entity;
using AppUow.Helpers;
namespace AppUow.Company
{
    /// <summary>
    /// The CLR type of each property matches its declared SqlDbType: string for NVarChar, Int64 for
    /// BigInt and int for Int. A new parameter should follow the same pairing and take the next
    /// FunctionOrder value, 7.
    /// </summary>
    public class ComNameFreeTextSearchParams { 

        /// <summary>
        /// ComUserId is the only string besides SearchString. An unset string stays null, while the
        /// Int64 and int properties default to 0.
        /// </summary>
        [Helpers.CodeFunctionAttributes.FunctionOrder(1)]
        [Helpers.CodeFunctionAttributes.Name("comUserId")]
        [Helpers.CodeFunctionAttributes.ParameterType(System.Data.SqlDbType.NVarChar)]
        public string ComUserId { get; set; }

        [Helpers.CodeFunctionAttributes.FunctionOrder(2)]
        [Helpers.CodeFunctionAttributes.Name("startFolderId")]
        [Helpers.CodeFunctionAttributes.ParameterType(System.Data.SqlDbType.BigInt)]
        public Int64 StartFolderId { get; set; }

        [Helpers.CodeFunctionAttributes.FunctionOrder(3)]
        [Helpers.CodeFunctionAttributes.Name("classCategoryId")]
        [Helpers.CodeFunctionAttributes.ParameterType(System.Data.SqlDbType.BigInt)]
        public Int64 ClassCategoryId { get; set; }

        [Helpers.CodeFunctionAttributes.FunctionOrder(4)]
        [Helpers.CodeFunctionAttributes.Name("objectState")]
        [Helpers.CodeFunctionAttributes.ParameterType(System.Data.SqlDbType.Int)]
        public int ObjectState { get; set; }

        [Helpers.CodeFunctionAttributes.FunctionOrder(5)]
        [Helpers.CodeFunctionAttributes.Name("objectKind")]
        [Helpers.CodeFunctionAttributes.ParameterType(System.Data.SqlDbType.Int)]
        public int ObjectKind { get; set; }

        [Helpers.CodeFunctionAttributes.FunctionOrder(6)]
        [Helpers.CodeFunctionAttributes.Name("searchString")]
        [Helpers.CodeFunctionAttributes.ParameterType(System.Data.SqlDbType.NVarChar)]
        public string SearchString { get; set; }

    }
}
