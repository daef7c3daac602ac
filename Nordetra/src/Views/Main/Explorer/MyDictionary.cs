/*
 * Plain data holder that pairs an attribute id with its string value.
 */
namespace Nordetra.Views.Main.Explorer
{
    public class MyDictionary
    {
        public long attributeId { get; set; }
        public string value { get; set; }
    }
}
