using System;

namespace Nordetra.Views.Main
{
    /// <summary>Holds a value with the date format it is shown in.</summary>
    public class MyDateTimeWrapper<T>
    {
        public MyDateTimeWrapper(string format)
        {
            Format = format;
        }

        public string Format { get; }

        public T Value { get; set; }

        public string ToString(DateTimeOffset dateTime)
        {
            return dateTime.ToString(Format);
        }
    }
}
