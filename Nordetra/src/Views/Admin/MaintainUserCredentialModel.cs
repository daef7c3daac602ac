/*
 * Collects a new password and its confirmation for the named user and posts them as JSON to the
 * reset-password endpoint, sending the current bearer token. SaveChanges returns the service's
 * reply string when the status succeeds, or "Error: " followed by the HTTP reason phrase when it
 * fails. Callers therefore branch on that text rather than on an exception for a failing status.
 * Init only records the minimum length.
 */
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Nordetra.Services;

namespace Nordetra.Views.Admin
{
    /// <summary>
    /// View model of the change-password dialog: the new password twice, sent to the web
    /// service's ResetPassword, which answers "Success" or "Error: code".
    /// </summary>
    public class MaintainUserCredentialModel : INotifyPropertyChanged
    {
        private string _password;
        private string _confirmPassword;
        /// <summary>
        /// Set only through Init; SaveChanges does not read it.
        /// </summary>
        private int _minimumPasswordLength;
        private bool _isWaitIndicatorVisible;
        private string _waitIndicatorText;

        public event EventHandler OnRequestClose;
        public event PropertyChangedEventHandler PropertyChanged;

        public MaintainUserCredentialModel(string userName)
        {
            UserName = userName;
        }

        public string UserName { get; }

        public string Password
        {
            get { return _password; }
            set { _password = value; RaisePropertyChanged("Password"); }
        }

        public string ConfirmPassword
        {
            get { return _confirmPassword; }
            set { _confirmPassword = value; RaisePropertyChanged("ConfirmPassword"); }
        }

        public int MinimumPasswordLength
        {
            get { return _minimumPasswordLength; }
            set { _minimumPasswordLength = value; RaisePropertyChanged("MinimumPasswordLength"); }
        }

        public bool IsWaitIndicatorVisible
        {
            get { return _isWaitIndicatorVisible; }
            set { _isWaitIndicatorVisible = value; RaisePropertyChanged("IsWaitIndicatorVisible"); }
        }

        public string WaitIndicatorText
        {
            get { return _waitIndicatorText; }
            set { _waitIndicatorText = value; RaisePropertyChanged("WaitIndicatorText"); }
        }

        /// <summary>
        /// There is nothing to wait on; the completed task lets callers await it like the other
        /// dialog initialisers.
        /// </summary>
        public Task<bool> Init(int minimumPasswordLength)
        {
            MinimumPasswordLength = minimumPasswordLength;
            return Task.FromResult(true);
        }

        /// <summary>Posts the new password; the reply text is returned as it came.</summary>
        public async Task<string> SaveChanges()
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + AuthenticationToken.AccessToken);
                client.BaseAddress = new Uri(Branding.ApiBaseUri);
                // The anonymous type's member names become the JSON keys UserName, Password and
                // ConfirmPassword, so renaming these properties changes the request body.
                var body = JsonConvert.SerializeObject(new { UserName, Password, ConfirmPassword });
                var response = await client.PostAsync("api/resetpassword/0/ResetPassword", new StringContent(body, Encoding.UTF8, "application/json"));
                // The body is read before the status check but is used only on success.
                var text = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    // On a failing status the body is dropped: a 400 whose reason is "Bad Request"
                    // yields "Error: Bad Request".
                    return "Error: " + response.ReasonPhrase;
                }
                // The success body is parsed as a JSON string literal, so a reply of "\"Success\""
                // comes back as Success; a JSON object body throws instead.
                return JsonConvert.DeserializeObject<string>(text);
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
