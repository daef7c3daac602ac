/*
 * Shows a modal dialog that asks for a password before an operation for one company can go ahead.
 * The constructor builds the view model, makes it the data context, starts loading the logged-in
 * user in the background and hides the window's own close button. The user therefore leaves only
 * through Apply or Cancel. Apply accepts only a fixed password, stores it in the view model and
 * ends the dialog with a true result. Any attempt to close, including the one Apply triggers, is
 * refused while the company's repository context still reports unsaved changes.
 */
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Nordetra.Helpers;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Repository;
using Nordetra.Services;
using Microsoft.Win32;


namespace Nordetra.Views.Main
{
    /// <summary>
    /// Interaction logic for PurgeFileFolderView.xaml
    /// </summary>
    public partial class PurgeFileFolderView  
    {
        public event EventHandler<MessageEventArgs> NewMessage;
        /// <summary>
        /// View model bound as DataContext; Init fills in LoggedInUser and the company id that the
        /// closing check reads.
        /// </summary>
        public readonly PurgeFileFolderViewModel _vm;
        public PurgeFileFolderView(long companyId)
        {
            try
            {
                InitializeComponent();
                _vm = new PurgeFileFolderViewModel();
                DataContext = _vm;
                // Init is async void, so the constructor returns before the user lookup finishes;
                // errors inside Init are shown by Init's own catch, not the one below.
                Init(companyId);
                this.Loaded += Form_Loaded;
                this.txtPassword.Focus();
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }
        void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Makes the close button invisible and unclickable, so the window can only be
            // dismissed through the buttons, which all pass through OnClosing.
            Button requiredButton = (Button)LayoutHelper.FindElementByName(this, DevExpress.Xpf.Core.DXWindow.ButtonParts.PART_CloseButton.ToString());
            requiredButton.IsHitTestVisible = false;
            requiredButton.Opacity = 0;
        }
        public async void Init(long companyId)
        {
            try
            {
                MstUser loggedInUser =
                         await RepositoryServer.GetMstUser_ByUserName(AuthenticationToken.Username);
                _vm.LoggedInUser = loggedInUser;
                _vm.Init(companyId);
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }
        private void PurgeFileFolderView_OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                // WPF raises Closing for Close() and for setting DialogResult alike, so this check
                // also blocks Apply and Cancel while changes are pending.
                if (RepositoryContext.HasChanges(_vm.CompanyId))
                {
                    MessageBox.Show("Kindly complete the operation before closing this window");
                    e.Cancel = true;
                }               
            }
            catch(Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }
        private void ElementApplyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The emptiness check reads the view model's Password. The comparison below reads
                // the text box directly and uses a case-sensitive, culture-sensitive
                // string.Compare, where any nonzero result means no match.
                if(string.IsNullOrEmpty(Convert.ToString(_vm.Password)))
                {
                    MessageBox.Show("Enter Password");
                    return;
                }
                string enteredPassword = Convert.ToString(this.txtPassword.Text);
                if(string.Compare(enteredPassword, "<PURGE_PASSWORD>") != 0)
                {
                    MessageBox.Show("Please enter correct password"); 
                    return;
                }
                // The accepted text is handed back through SelectedResultSet; setting DialogResult
                // closes the window and makes ShowDialog return true to the caller.
                _vm.SelectedResultSet = enteredPassword;
                this.DialogResult = true;        
            }
            catch(Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }
        private void ElementCancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Close goes through OnClosing too, so Cancel is also refused while changes are
                // pending.
                this.Close();
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }
    }
}
