// Stand-in for Gnostice.Documents.Framework (Gnostice.Documents): licence activation. The vendor's licence check
// stays in force: this stand-in holds no key and accepts none, so the framework stays unlicensed and its viewers
// refuse to open documents.
namespace Gnostice.Documents
{
    public static class Framework
    {
        /// <summary>False: no key is accepted by the stand-in.</summary>
        public static bool IsLicensed { get; private set; }

        public static string LicenseError { get; private set; } = "The document framework is not licensed.";

        public static void ActivateLicense(string licenseKey)
        {
            IsLicensed = false;
            LicenseError = "The document framework licence key was not accepted.";
        }
    }
}
