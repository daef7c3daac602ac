using Newtonsoft.Json;

namespace Nordetra.Services
{
    /// <summary>
    /// The bearer token of the signed-in user. Deserializing the /Token reply into this class
    /// stores its access_token and userName in the static properties the client reads.
    /// </summary>
    public class AuthenticationToken
    {
        public static string AccessToken { get; set; }
        public static string Username { get; set; }

        [JsonProperty("access_token")]
        private string AccessTokenJson { get => AccessToken; set => AccessToken = value; }

        [JsonProperty("userName")]
        private string UsernameJson { get => Username; set => Username = value; }

        public static void reset()
        {
            AccessToken = null;
            Username = null;
        }
    }
}
