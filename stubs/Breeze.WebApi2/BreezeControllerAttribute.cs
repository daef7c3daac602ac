// Stand-in for the Breeze.WebApi2 package: [BreezeController] sets a Web API 2 controller up as
// Breeze's does: JSON for Breeze clients (Json.NET with $type names and $id/$ref references),
// OData-style query options applied to IQueryable results, and save errors returned with their
// entity errors.
using System;
using System.Collections;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Runtime.Serialization;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Breeze.ContextProvider;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Breeze.WebApi2
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class BreezeControllerAttribute : Attribute, IControllerConfiguration
    {
        public void Initialize(HttpControllerSettings settings, HttpControllerDescriptor descriptor)
        {
            settings.Formatters.Remove(settings.Formatters.JsonFormatter);
            settings.Formatters.Insert(0, CreateJsonFormatter());
            settings.Services.Add(typeof(IFilterProvider), new BreezeFilterProvider());
        }

        /// <summary>Json.NET as Breeze clients read it.</summary>
        public static JsonMediaTypeFormatter CreateJsonFormatter()
        {
            var formatter = new JsonMediaTypeFormatter();
            formatter.SerializerSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Include,
                PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                TypeNameHandling = TypeNameHandling.Objects,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
                SerializationBinder = new ProxyTypeBinder(),
                Converters = { new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd\\THH:mm:ss.fffK" } },
            };
            return formatter;
        }

        /// <summary>Names Entity Framework proxy types by the entity type they derive from.</summary>
        private class ProxyTypeBinder : DefaultSerializationBinder
        {
            public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                if (serializedType.Namespace == "System.Data.Entity.DynamicProxies" && serializedType.BaseType != null)
                    serializedType = serializedType.BaseType;
                base.BindToName(serializedType, out assemblyName, out typeName);
            }
        }
    }

    /// <summary>Puts the query and save-error filters on every action of a Breeze controller.</summary>
    internal class BreezeFilterProvider : IFilterProvider
    {
        public System.Collections.Generic.IEnumerable<FilterInfo> GetFilters(System.Web.Http.HttpConfiguration configuration, HttpActionDescriptor actionDescriptor)
        {
            if (!actionDescriptor.ControllerDescriptor.GetCustomAttributes<BreezeControllerAttribute>(true).Any())
                yield break;
            yield return new FilterInfo(new BreezeQueryableAttribute(), FilterScope.Controller);
            yield return new FilterInfo(new SaveErrorFilterAttribute(), FilterScope.Controller);
        }
    }

    /// <summary>Applies $filter, $orderby, $skip, $top, $expand, $select and $inlinecount to an IQueryable or IEnumerable result.</summary>
    public class BreezeQueryableAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuted(HttpActionExecutedContext context)
        {
            var response = context.Response;
            if (response == null || !(response.Content is ObjectContent content) || content.Value == null || content.Value is string)
                return;
            if (!(content.Value is IEnumerable enumerable))
                return;

            var options = context.Request.GetQueryNameValuePairs()
                .Where(p => p.Key.StartsWith("$"))
                .GroupBy(p => p.Key)
                .ToDictionary(g => g.Key, g => g.Last().Value);
            if (options.Count == 0)
                return;

            var queryable = enumerable as IQueryable ?? QueryOptions.AsQueryable(enumerable);
            var result = QueryOptions.Apply(queryable, options);
            response.Content = new ObjectContent(result.GetType(), result, content.Formatter, content.Headers.ContentType);
        }
    }

    /// <summary>Answers an EntityErrorsException with its status code and entity errors.</summary>
    public class SaveErrorFilterAttribute : ExceptionFilterAttribute
    {
        public override void OnException(HttpActionExecutedContext context)
        {
            if (!(context.Exception is EntityErrorsException exception))
                return;
            var error = new SaveError { Message = exception.Message, EntityErrors = exception.EntityErrors };
            var formatter = BreezeControllerAttribute.CreateJsonFormatter();
            context.Response = new HttpResponseMessage(exception.StatusCode)
            {
                Content = new ObjectContent<SaveError>(error, formatter),
            };
        }
    }

    public class SaveError
    {
        public string Message { get; set; }
        public System.Collections.Generic.List<EntityError> EntityErrors { get; set; }
    }

    /// <summary>The answer to a query with $inlinecount=allpages.</summary>
    public class QueryResult
    {
        public object Results { get; set; }
        public long? InlineCount { get; set; }
    }
}
