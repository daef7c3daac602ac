/*
 * Extends JToken with an emptiness test: null, JSON null, an empty array or object, or an empty
 * string count as empty; numbers and booleans never do.
 */
namespace AppApi.Helpers
{
    using Newtonsoft.Json.Linq;

    public static class JsonExtensions
    {
        public static bool IsNullOrEmpty(this JToken token)
        {
            return (token == null) ||
                   (token.Type == JTokenType.Array && !token.HasValues) ||
                   (token.Type == JTokenType.Object && !token.HasValues) ||
                   (token.Type == JTokenType.String && token.ToString() == string.Empty) ||
                   (token.Type == JTokenType.Null);
        }
    }
}
