// Stand-in for DevExpress.Data and DevExpress.Data.Async.Helpers (DevExpress.Data): the column types and the
// row wrapper of instant-feedback sources that the client names.
namespace DevExpress.Data
{
    public enum UnboundColumnType { Bound, Integer, Decimal, DateTime, String, Boolean, Object }

    public enum ColumnSortOrder { None, Ascending, Descending }

    /// <summary>A row of an instant-feedback source that is still being fetched.</summary>
    public sealed class NotLoadedObject
    {
        public static readonly NotLoadedObject Instance = new NotLoadedObject();
        NotLoadedObject() { }
    }
}

namespace DevExpress.Data.Async.Helpers
{
    /// <summary>A row of an instant-feedback source; OriginalRow is the object the service returned.</summary>
    public class ReadonlyThreadSafeProxyForObjectFromAnotherThread
    {
        public ReadonlyThreadSafeProxyForObjectFromAnotherThread(object originalRow) { OriginalRow = originalRow; }
        public object OriginalRow { get; }
    }
}

namespace DevExpress.Data.Browsing
{
    /// <summary>Holds the namespace the client imports; the client uses none of its types.</summary>
    internal static class NamespaceHolder { }
}

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }
}
