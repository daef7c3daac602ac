// Stand-in for the Z.EntityFramework.Extensions package: the options of a bulk operation that the
// callers set (BatchSize, BatchTimeout).
namespace Z.BulkOperations
{
    public class BulkOperation
    {
        /// <summary>Rows written per SaveChanges; 0 writes all in one.</summary>
        public int BatchSize { get; set; }

        /// <summary>Command timeout in seconds; 0 keeps the context's.</summary>
        public int BatchTimeout { get; set; }
    }

    public class BulkOperation<T> : BulkOperation
    {
    }
}
