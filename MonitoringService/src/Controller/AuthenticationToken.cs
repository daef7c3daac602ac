using Newtonsoft.Json;

namespace MonitoringService.Controller
{
	/// <summary>
	/// The reply of the web service's Token endpoint. The service keeps one token for all its calls,
	/// so deserializing a reply stores the access token in the static property.
	/// </summary>
	public class AuthenticationToken
	{
		[JsonProperty("access_token")]
		public static string AccessToken { get; set; }
	}
}
