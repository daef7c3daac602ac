namespace AppApi.Controllers
{
    // Envelopes the ApiCompany actions answer with; each serializes as { "value": ... }
    // (a Tuple as { "Item1": ..., "Item2": ... }).

    /// <summary>A single saved item (note, notification, reminder).</summary>
    public class SavedItem<T>
    {
        public T value { get; set; }

        public SavedItem(T item)
        {
            value = item;
        }
    }

    /// <summary>A single item with its computed properties (a folder with its allowed operations).</summary>
    public class ComputedItem<T>
    {
        public T value { get; set; }

        public ComputedItem(T item)
        {
            value = item;
        }
    }

    /// <summary>The items of an answer.</summary>
    public class PackageOfItems<T>
    {
        public T value { get; set; }

        public PackageOfItems(T items)
        {
            value = items;
        }
    }

    /// <summary>A query result; the query runs when the answer is serialized.</summary>
    public class ApiResponse<T>
    {
        public T value { get; set; }

        public ApiResponse(T result)
        {
            value = result;
        }
    }
}
