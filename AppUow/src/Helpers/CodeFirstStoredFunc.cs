using System;
using System.Data;
using System.Data.Entity;
using System.Linq;
using AppUow.Company;

namespace AppUow.Helpers
{
    /// <summary>
    /// Attributes that describe a table-valued SQL function to the context: the function's name and
    /// row type on the context property, and each parameter's name, SQL type and position on the
    /// parameter class.
    /// </summary>
    public static class CodeFunctionAttributes
    {
        [AttributeUsage(AttributeTargets.Property)]
        public class NameAttribute : Attribute
        {
            public NameAttribute(string name)
            {
                Name = name;
            }

            public string Name { get; }
        }

        [AttributeUsage(AttributeTargets.Property)]
        public class ReturnTypesAttribute : Attribute
        {
            public ReturnTypesAttribute(Type[] returnTypes)
            {
                ReturnTypes = returnTypes;
            }

            public Type[] ReturnTypes { get; }
        }

        [AttributeUsage(AttributeTargets.Property)]
        public class FunctionOrderAttribute : Attribute
        {
            public FunctionOrderAttribute(int order)
            {
                Order = order;
            }

            public int Order { get; }
        }

        [AttributeUsage(AttributeTargets.Property)]
        public class ParameterTypeAttribute : Attribute
        {
            public ParameterTypeAttribute(SqlDbType type)
            {
                Type = type;
            }

            public SqlDbType Type { get; }
        }
    }

    public static class CodeFirstStoredFunc
    {
        /// <summary>
        /// Gives every TableValueFunction property of the context a function bound to the context,
        /// named and typed by the property's attributes. The SQL functions themselves come from the
        /// migrations.
        /// </summary>
        public static void InitializeTableFunctions(DbContext context)
        {
            foreach (var property in context.GetType().GetProperties()
                         .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(TableValueFunction<>)))
            {
                var name = ((CodeFunctionAttributes.NameAttribute)Attribute.GetCustomAttribute(property, typeof(CodeFunctionAttributes.NameAttribute)))?.Name ?? property.Name;
                var returnTypes = ((CodeFunctionAttributes.ReturnTypesAttribute)Attribute.GetCustomAttribute(property, typeof(CodeFunctionAttributes.ReturnTypesAttribute)))?.ReturnTypes;
                var function = Activator.CreateInstance(property.PropertyType, context, name, returnTypes != null && returnTypes.Length > 0 ? returnTypes[0] : typeof(AppModel.Company.IdClass));
                property.SetValue(context, function);
            }
        }
    }
}
