namespace AppApi
{
    /// <summary>Names of the value fields of an attribute in a request's JSON.</summary>
    public enum JsonRequestEnum
    {
        StringValue,
        DateTimeValue,
        BooleanValue,
        IntegerValue
    }
}
