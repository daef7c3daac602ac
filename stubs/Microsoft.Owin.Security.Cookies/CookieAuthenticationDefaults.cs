// Stand-in for Microsoft.Owin.Security.Cookies (Katana): the cookie authentication type name.
namespace Microsoft.Owin.Security.Cookies
{
    public static class CookieAuthenticationDefaults
    {
        public const string AuthenticationType = "Cookies";
    }
}
