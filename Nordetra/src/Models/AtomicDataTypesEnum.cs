namespace Nordetra.Models
{
    /// <summary>
    /// Attribute data types (ComAtomicDataType ids, the server's AtomicDataTypesEnum); the *Type names are the same values.
    /// </summary>
    public enum AtomicDataTypesEnum
    {
        String = 0,
        DateTime = 1,
        Boolean = 2,
        Integer = 3,
        StringType = String,
        DateTimeType = DateTime,
        BooleanType = Boolean,
        IntegerType = Integer
    }
}
