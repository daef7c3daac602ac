using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppApi.Tests
{
    /// <summary>Log in for a token (POST /Token, ApplicationOAuthProvider) and use it on an [Authorize] endpoint.</summary>
    [Collection("WebService")]
    public class TokenTests
    {
        private readonly WebService _service;

        public TokenTests(WebService service) { _service = service; }

        private HttpResponseMessage RequestToken(string userName, string password) =>
            _service.Client.PostAsync("Token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "password",
                ["username"] = userName,
                ["password"] = password,
                // The desktop client as the master seed registers it (006 MasterConfiguration).
                ["client_id"] = "nordetraClient",
                ["client_secret"] = "<desktop-client-secret>",
                ["client_version"] = "1.0",
                ["client_application"] = "Nordetra",
                ["forcelogin"] = "True",
            })).Result;

        [Fact]
        public void AdminGetsABearerTokenThatAnAuthorizeEndpointAccepts()
        {
            var response = RequestToken("admin", _service.AppSetting("AdminInitialPassword"));
            var body = JObject.Parse(response.Content.ReadAsStringAsync().Result);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("bearer", (string)body["token_type"]);
            Assert.Equal("admin", (string)body["userName"]);
            Assert.Equal("nordetraClient", (string)body["as:client_id"]);

            var anonymous = _service.Client.GetAsync("breeze/master/0/GetAllCompanies").Result;
            Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);

            var request = new HttpRequestMessage(HttpMethod.Get, "breeze/master/0/GetAllCompanies");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", (string)body["access_token"]);
            var companies = _service.Client.SendAsync(request).Result;
            Assert.Equal(HttpStatusCode.OK, companies.StatusCode);
            Assert.IsType<JArray>(JToken.Parse(companies.Content.ReadAsStringAsync().Result));
        }

        [Fact]
        public void AWrongPasswordIsRefusedWithTheProvidersError()
        {
            var response = RequestToken("admin", "not the password");
            var body = JObject.Parse(response.Content.ReadAsStringAsync().Result);
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("invalid_grant", (string)body["error"]);
            Assert.Equal("The user name or password is incorrect.", (string)body["error_description"]);
            Assert.Null(body["access_token"]);
        }
    }
}
