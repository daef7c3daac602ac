/*
 * Backs the login view with bindable state and with the HTTP calls made before login. Each
 * settable property stores its value and raises PropertyChanged under its own name, while the
 * company getters read the static App.AccessibleCompanies list instead of local fields.
 * CheckAnyCompanies and GetApiToken each build a fresh HttpClient on Branding.ApiBaseUri: the
 * first stores its answer in HasAnyCompanies, and the second posts the typed LoginId and Password
 * to the token endpoint and turns known server error codes into exceptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using Nordetra.Helpers;
using System.Windows;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using System.Data.Common;
using Nordetra.Services;
using Nordetra.Models.Master;
using System.Net;

namespace Nordetra.Views.Login
{
    public class LoginViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this object's PropertyChanged event. ! Do not change the name here
        /// We need this method name to be called from the properties.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public LoginViewModel()
        {
            
        }

        private string _LoginId;
        public string LoginId
        {
            get { return _LoginId; }
            set
            {
                _LoginId = value;
                RaisePropertyChanged("LoginId");
            }
        }

        private string _Password;
        public string Password
        {
            get { return _Password; }
            set
            {
                _Password = value;
                RaisePropertyChanged("Password");
            }
        }

        private long? _companyId;
        public long? CompanyId
        {
            get { return _companyId; }
            set
            {
                _companyId = value;
                RaisePropertyChanged("CompanyId");
            }
        }
        /// <summary>
        /// True when the company list is not loaded yet or holds zero or one companies, and false
        /// only with two or more; for example, three accessible companies give false.
        /// </summary>
        public bool CanAutoLogin
        {
            get
            {
                if(App.AccessibleCompanies == null)
                {
                    return true;
                } 
                else if(App.AccessibleCompanies.Count > 1)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Each read raises a change for CanAutoLogin so bindings re-evaluate it whenever the list
        /// is fetched, and it returns a new list built by ToList, or null before
        /// App.AccessibleCompanies is set.
        /// </summary>
        public List<MstCompany> MstCompanies
        {
            get
            {
                RaisePropertyChanged("CanAutoLogin");
                if (App.AccessibleCompanies != null)
                {
                    return App.AccessibleCompanies.ToList();
                    
                }
                return null;
            }
        }

        private bool _hasAnyCompanies;

        public bool HasAnyCompanies
        {
            get { return _hasAnyCompanies; }
            set
            {
                _hasAnyCompanies = value;
                RaisePropertyChanged("HasAnyCompanies");
            }
        }

        private bool _IsWaitIndicatorVisible;
        public bool IsWaitIndicatorVisible
        {
            get { return _IsWaitIndicatorVisible; }
            set
            {
                _IsWaitIndicatorVisible = value;
                RaisePropertyChanged("IsWaitIndicatorVisible");
            }
        }
        private string _version;
        public string Version
        {
            get { return _version; }
            set
            {
                _version = value;
                RaisePropertyChanged("Version");
            }
        }
        private string _WaitIndicatorText;
        public string WaitIndicatorText
        {
            get { return _WaitIndicatorText; }
            set
            {
                _WaitIndicatorText = value;
                RaisePropertyChanged("WaitIndicatorText");
            }
        }

        public string ApplicationVersion  => Branding.ApplicationVersion;
        
        
        public async Task<bool> Init()
        {
            return true;
        }

        /// <summary>
        /// The response body is lower-cased and compared with "true", so "True" or "true" sets
        /// HasAnyCompanies and any other body, including an error page, clears it. The method
        /// itself always returns true.
        /// </summary>
        public async Task<bool> CheckAnyCompanies()
        {
            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(Branding.ApiBaseUri);

                var response = await client.GetAsync("breeze/master/api/HasAnyCompanies");
                var res = response.Content.ReadAsStringAsync().Result;
                HasAnyCompanies = res.ToLower() == "true";

                return true;
            }

        }

        /// <summary>
        /// Sends a password grant to the "Token" endpoint as a form-encoded body and returns the
        /// raw JSON reply, so LoginId and Password must be set first. The client version comes from
        /// the executing assembly's file version and the application name from its assembly name.
        /// </summary>
        public async Task<string> GetApiToken(string clientId, string clientSecret, bool forceLogin)
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var fvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location);
            var version = fvi.FileVersion;

            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(Branding.ApiBaseUri);

                // Every field except forceLogin is URL-encoded; forceLogin is formatted by
                // bool.ToString and so goes out as "True" or "False".
                var response = await client.PostAsync("Token", new StringContent(
                String.Format("forcelogin={4}&grant_type=password&username={0}&password={1}&client_id={2}&client_secret={3}&client_version={5}&client_application={6}",
                System.Net.WebUtility.UrlEncode(LoginId),
                System.Net.WebUtility.UrlEncode(Password),
                System.Net.WebUtility.UrlEncode(clientId),
                System.Net.WebUtility.UrlEncode(clientSecret),
                forceLogin,
                System.Net.WebUtility.UrlEncode(version),
                System.Net.WebUtility.UrlEncode(assembly.GetName().Name)
                ),
                    Encoding.UTF8, "application/x-www-form-urlencoded"));

                var resultJson = response.Content.ReadAsStringAsync().Result;

                // The reply is read as a flat string dictionary. The Select into a nullable pair
                // makes FirstOrDefault yield null when there is no "error" key, since a default
                // KeyValuePair would never be null.
                var values = JsonConvert.DeserializeObject<Dictionary<string, string>>(resultJson);

                var entry = values.Where(p => p.Key == "error")
                    .Select(e => new KeyValuePair<string, string>?(e)).FirstOrDefault();

                if (entry != null)
                {
                    // Only these five codes throw: the first three keep the server code as the
                    // message, and the last two get readable text. Any other error value falls
                    // through, and the JSON is returned unchanged.
                    if (entry.Value.Value == "licenses_exceeded") { throw new Exception("licenses_exceeded"); }
                    if (entry.Value.Value == "invalid_client_version") { throw new Exception("invalid_client_version"); }
                    if (entry.Value.Value == "session_exists") { throw new Exception("session_exists"); }
                    if (entry.Value.Value == "invalid_clientId") { throw new Exception("Illegal Application"); }
                    if (entry.Value.Value == "invalid_grant") { throw new Exception("Incorrect Login"); }
                }
                return resultJson;
            }
        }
    }
}
