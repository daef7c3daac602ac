namespace AppApi.Controllers
{
    // Envelopes the ApiCompany actions answer with; each serializes as { "value": ... }
    // (tuple as { "Item1": ..., "Item2": ... }).

    /// <summary>A single saved item (note, notification, reminder).</summary>
    public class l<T>
    {
        public T value { get; set; }

        public l(T item)
        {
            value = item;
        }
    }

    /// <summary>A single item with its computed properties (a folder with its allowed operations).</summary>
    public class prop<T>
    {
        public T value { get; set; }

        public prop(T item)
        {
            value = item;
        }
    }

    /// <summary>Two values answered together.</summary>
    public class tuple<A, B>
    {
        public A Item1 { get; set; }
        public B Item2 { get; set; }

        public tuple(A item1, B item2)
        {
            Item1 = item1;
            Item2 = item2;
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
