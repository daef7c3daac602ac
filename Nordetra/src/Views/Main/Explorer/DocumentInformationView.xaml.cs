/*
 * A WPF control that shows one company document and its versions. Changing the current row of the
 * versions grid downloads that version's preview from the API into a temporary folder. Mail and
 * HTML documents are shown as HTML text, and everything else goes to a document previewer. Links
 * inside that HTML fetch email attachments into extra tabs. Other actions download the full
 * content into a tab, into a file the user picks, or into a file opened by the shell. The field
 * directoryName is shared by all these paths: the version-change handler resets it, and the other
 * downloads write into it, so they depend on a version having been selected first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using Microsoft.Win32;
using Nordetra.Helpers;
using Nordetra.Models;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Repository;
using Nordetra.Services;
using TheArtOfDev.HtmlRenderer.Core.Entities;
using TheArtOfDev.HtmlRenderer.WPF;

namespace Nordetra.Views.Main.Explorer
{


    /// <summary>
    /// Interaction logic for DocumentInformationView.xaml
    /// </summary>
    public partial class DocumentInformationView : UserControl
    {
        /// <summary>
        /// Created in the constructor and set as the DataContext, so the bindings and every handler
        /// here read the company, document and busy flag from this one instance.
        /// </summary>
        private readonly DocumentInformationViewModel _vm;
        /// <summary>
        /// Temporary folder for downloaded previews and content. It stays null until the first
        /// version change. Each later change deletes the folder and reads the path again from the
        /// registry setting.
        /// </summary>
        private string directoryName = null;
        private bool DownloadRequired = false;
        public event EventHandler<MessageEventArgs> NewMessage;

        /// <summary>
        /// The view model is created and bound before Init runs, so Init can store the logged-in
        /// user on it.
        /// </summary>
        public DocumentInformationView()
        {
            InitializeComponent();
            _vm = new DocumentInformationViewModel();
            DataContext = _vm;
            Init();
        }
        /// <summary>
        /// Looks up the current user in the local repository by the authenticated user name. It
        /// also subscribes to the previewer's messages, which ReleaseResources removes again, so
        /// the two calls should be paired.
        /// </summary>
        public void Init()
        {
            downloadButtons.Visibility = Visibility.Hidden;
            MstUser user = RepositoryLocal.GetMstUser_ByUserName(AuthenticationToken.Username);
            _vm.LoggedInUser = user;
            MyDocumentPreviewer.NewMessage += MessageReceived;
        }
        public long? getCompanyId()
        {
            return _vm.CompanyId;
        }
        public long? getDocumentId()
        {
            return _vm.ComDocumentId;
        }
        public void ReleaseResources()
        {
            MyDocumentPreviewer.NewMessage -= MessageReceived;
        }
        public void StartBusy()
        {
            _vm.IsWaitIndicatorVisible = true;
        }

        public void StopBusy()
        {
            _vm.IsWaitIndicatorVisible = false;
        }
        /// <summary>
        /// Shows the wait indicator only when both ids are present, loads the document through the
        /// view model, then focuses the grid's first row. Exceptions from the load propagate,
        /// because the finally block is empty. When no exception occurs, the result is true.
        /// </summary>
        public async Task<bool> SetActiveDocument2(long? companyId, long? comDocumentId)
        {
            try
            {
                if (!companyId.HasValue || !comDocumentId.HasValue)
                {
                    _vm.IsWaitIndicatorVisible = false;
                }
                else
                {
                    _vm.IsWaitIndicatorVisible = true;
                }

                _vm.CompanyId = companyId;
                await _vm.SetActiveDocument(companyId, comDocumentId);
                GridControlVersions.View.FocusedRowHandle = 0;
            }
            finally
            {
            }
            return true;
        }
        /// <summary>
        /// Opens the maintenance dialog for the current document's folder and id. It needs
        /// CompanyId, ComDocument and ComFolder to be set; if any is missing, the exception is
        /// caught and shown as a message box. The dialog's messages are routed into
        /// MessageReceived, so it can ask for a full view or a download.
        /// </summary>
        private void ElementEditButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                MaintainDocumentView mp = new MaintainDocumentView(_vm.CompanyId.Value, _vm.ComDocument.ComFolder.NamePath,
                    _vm.ComDocument.ComFolder.ParentFolderId, _vm.ComDocument.ComFolder.Id, _vm.ComDocument.Id);
                mp.NewMessage += this.MessageReceived;
                mp.ShowDialog();
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }
        /// <summary>
        /// Acts on two message strings from the previewer or the edit dialog and ignores all
        /// others. "ShowCompleteDocument" loads the full content of the current version into a new
        /// tab, and "DownloadDocument" saves it to a file.
        /// </summary>
        public async void MessageReceived(object sender, MessageEventArgs e)
        {
            if (e.Message == "ShowCompleteDocument")
            {
                try
                {
                    StartBusy();
                    var itm = GridControlVersions.CurrentItem as ComDocumentVersion;
                    if (itm != null)
                    {
                        MyDocumentViewer dv = new MyDocumentViewer();
                        // The tab is added and selected before the download starts, so it appears
                        // at once and receives the file when the copy finishes. Setting AllowHide
                        // to False means the tab is closed rather than hidden.
                        var newTab = new DXTabItem
                        {
                            Header = _vm.ComDocument.Name,
                            AllowHide = DevExpress.Utils.DefaultBoolean.False,
                            Content = dv
                        };
                        MyDxTabControl.Items.Add(newTab);
                        MyDxTabControl.SelectedItem = newTab;
                        
                        // The timespanoffset query value is the local UTC offset in milliseconds.
                        // For example, UTC+2 gives 7200000 and UTC−5 gives -18000000.
                        Uri uri = new Uri($"{Branding.ApiBaseUri}api/downloaddocumentcontent/{_vm.CompanyId.ToString()}/{itm.Id.ToString()}?timespanoffset={DateTimeOffset.Now.Offset.TotalMilliseconds.ToString()}");
                        HttpWebRequest request = WebRequest.CreateHttp(uri);
                        request.Headers.Add("Authorization: Bearer " + AuthenticationToken.AccessToken);
                        WebResponse response = await request.GetResponseAsync();
                        // A GUID file name inside directoryName keeps repeated downloads from
                        // clashing, and the next version change deletes the file. If no version
                        // change has happened yet, directoryName is null, Path.Combine throws, and
                        // the catch below shows the error.
                        string fn = Path.Combine(directoryName, Guid.NewGuid().ToString());
                        using (FileStream fs = new FileStream(fn, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            await response.GetResponseStream().CopyToAsync(fs);
                            fs.Close();
                        }
                        // The document name and extension come from the document record, not from
                        // the downloaded file.
                        dv.SetDocument(_vm.ComDocument.Name, fn, _vm.ComDocument.ComDocumentExtension.Name);
                    }
                }
                catch (Exception ex)
                {
                    string msg = ExceptionHelper.GetCustomMessage(ex);
                    MessageBox.Show(msg, "Error");
                }
                finally
                {
                    StopBusy();
                }
            }
            if (e.Message == "DownloadDocument")
            {
                // Not awaited, so this method returns before the save finishes.
                downloadDocumentContent();
            }
        }

        /// <summary>
        /// The request is sent before the save dialog opens, so the dialog appears only after the
        /// server has responded. If the user cancels, the response is closed without being read.
        /// There is no catch, so only the busy flag is reset on failure.
        /// </summary>
        private async void downloadDocumentContent()
        {
            try
            {
                StartBusy();
                var itm = GridControlVersions.CurrentItem as ComDocumentVersion;
                if (itm != null)
                {
                    Uri uri = new Uri($"{Branding.ApiBaseUri}api/downloaddocumentcontent/{_vm.CompanyId.ToString()}/{itm.Id.ToString()}?timespanoffset={DateTimeOffset.Now.Offset.TotalMilliseconds.ToString()}");
                    HttpWebRequest request = WebRequest.CreateHttp(uri);
                    request.Headers.Add("Authorization: Bearer " + AuthenticationToken.AccessToken);
                    WebResponse response = await request.GetResponseAsync();

                    SaveFileDialog dlg = new SaveFileDialog();
                    dlg.FileName = _vm.ComDocument.Name;
                    // With AddExtension off, the file is saved under exactly the name in the
                    // dialog, which defaults to the document name.
                    dlg.AddExtension = false;
                    if (dlg.ShowDialog().GetValueOrDefault())
                    {
                        string fn = dlg.FileName;
                        using (FileStream fs = new FileStream(fn, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            await response.GetResponseStream().CopyToAsync(fs);
                            fs.Close();
                        }
                    }
                    response.Close();
                }
            }
            finally
            {
                StopBusy();
            }
        }

        /// <summary>
        /// Shows a local file in a new closable tab titled with its file name. The path is passed
        /// both as the display name and as the file to open, with no extension override.
        /// </summary>
        public void RenderFile(string fileNamePath)
        {
            FileInfo fi = new FileInfo(fileNamePath);

            MyDocumentViewer dv = new MyDocumentViewer();
            var newTab = new DXTabItem
            {
                Header = fi.Name,
                AllowHide = DevExpress.Utils.DefaultBoolean.False,
                Content = dv
            };
            MyDxTabControl.Items.Add(newTab);
            MyDxTabControl.SelectedItem = newTab;
            dv.SetDocument(fileNamePath, fileNamePath, null);
        }

        /// <summary>
        /// Runs on every change of the current version row. It clears the previous previews and the
        /// temporary folder, then downloads and shows the preview of the new row.
        /// </summary>
        private async void GridControlVersions_OnCurrentItemChanged(object sender,
            DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            #region Close Any Document Previewer Windows
            MyDocumentPreviewer.CloseDocumentIfAny();
            // Only tabs holding a viewer whose Name is empty are collected, so tabs that carry a
            // name are left open. They are gathered first and closed afterwards, because closing a
            // tab while enumerating Items would change the collection being enumerated.
            List<DXTabItem> containersToRemove = new List<DXTabItem>();
            foreach (var itm in MyDxTabControl.Items)
            {
                var container = itm as DXTabItem;
                if (container.Content is MyDocumentViewer)
                {
                    if (container.Name == "")
                    {
                        containersToRemove.Add(container);
                    }
                }
            }
            DXTabItem tabToClose;
            while (containersToRemove.Count > 0)
            {
                tabToClose = containersToRemove[0];
                containersToRemove.Remove(tabToClose);
                tabToClose.Close();
            }
            #endregion
            if (directoryName != null)
            {
                // This also removes the files that backed the tabs just closed.
                FileOperationHelper.DeleteDirectory(directoryName);
            }
            directoryName =
                    RegistryHelper.GetSettingValue(SettingNamesEnum.TempFolderPath);
            // With no current row, every preview surface and the download buttons are hidden.
            if (e.NewItem == null)
            {
                MyWebBrowser.Visibility = Visibility.Hidden;
                MyWebBrowser2.Visibility = Visibility.Hidden;
                downloadButtons.Visibility = Visibility.Hidden;
                MyDocumentPreviewer.Visibility = Visibility.Hidden;
                return;

            }
            if (!_vm.CompanyId.HasValue)
                return;
            var item = e.NewItem as ComDocumentVersion;
            long? documentVersionId = item?.Id;
            if (!documentVersionId.HasValue)
                return;
            // fn stays empty if the request fails before the file is created. The HTML branch then
            // shows nothing, while the previewer branch is handed the empty string.
            string fn = "";
            try
            {
                StartBusy();
                Uri uri = new Uri($"{Branding.ApiBaseUri}api/downloaddocumentpreview/{_vm.CompanyId.ToString()}/{documentVersionId.Value.ToString()}?timespanoffset={DateTimeOffset.Now.Offset.TotalMilliseconds.ToString()}");
                HttpWebRequest request = WebRequest.CreateHttp(uri);
                request.Headers.Add("Authorization: Bearer " + AuthenticationToken.AccessToken);
                WebResponse response = await request.GetResponseAsync();
                fn = Path.Combine(directoryName, Guid.NewGuid().ToString());
                using (FileStream fs = new FileStream(fn, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    await response.GetResponseStream().CopyToAsync(fs);
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                // An HTTP error with a response shows the server's status description. A
                // WebException without an HTTP response shows no message. Every other exception
                // goes through the custom message helper.
                if (ex is System.Net.WebException)
                {
                    var wex = ex as System.Net.WebException;
                    if (wex.Response is System.Net.HttpWebResponse)
                    {
                        var hwr = wex.Response as System.Net.HttpWebResponse;
                        MessageBox.Show(hwr.StatusDescription, "Error");
                    }
                }
                else
                {
                    string msg = ExceptionHelper.GetCustomMessage(ex);
                    MessageBox.Show(msg, "Error");
                }
            }

            finally
            {
                StopBusy();
            }
            if (_vm.ComDocument != null)
            {
                // The comparison ignores case, so ".MSG" and ".Htm" also take the HTML path. Only
                // these four extensions have their preview shown as text; all others go to the
                // previewer control.
                if (_vm.ComDocument.ComDocumentExtension.Name.ToLower().Equals(".msg", StringComparison.InvariantCultureIgnoreCase)
                    || _vm.ComDocument.ComDocumentExtension.Name.ToLower().Equals(".eml", StringComparison.InvariantCultureIgnoreCase)
                    || _vm.ComDocument.ComDocumentExtension.Name.ToLower().Equals(".html", StringComparison.InvariantCultureIgnoreCase)
                    || _vm.ComDocument.ComDocumentExtension.Name.ToLower().Equals(".htm", StringComparison.InvariantCultureIgnoreCase))
                {
                    // step 1 - htmlrenderer, if fails, then browser control
                    if (!String.IsNullOrEmpty(fn))
                    {
                        using (FileStream fs = new FileStream(fn, FileMode.Open, FileAccess.Read, FileShare.None))
                        {
                            // The whole file is read into memory before its deletion is attempted.
                            // The text is then decoded as UTF-8 from these bytes, not from the
                            // file.
                            byte[] bytes = new byte[fs.Length];
                            fs.Read(bytes, 0, (int) fs.Length);
                            try
                            {
                                // A failed delete is ignored. The file lies inside directoryName,
                                // which is deleted on the next version change anyway.
                                System.Threading.Thread.Sleep(100);
                                System.IO.File.Delete(fn);
                            }
                            catch (Exception ex)
                            {
                            };
                            MyWebBrowser.Visibility = Visibility.Visible;
                            // The download buttons are shown only while the HTML view is active.
                            downloadButtons.Visibility = Visibility.Visible;
                            MyDocumentPreviewer.Visibility = Visibility.Hidden;
                            string stringToDisplay = System.Text.Encoding.UTF8.GetString(bytes);
                            try
                            {
                                // The HTML renderer is tried first. If it throws, the standard
                                // browser control shows the same text instead.
                                MyWebBrowser.Text = stringToDisplay;
                                MyWebBrowser2.Visibility = Visibility.Hidden;
                            }
                            catch (Exception ex)
                            {
                                MyWebBrowser.Visibility = Visibility.Hidden;
                                MyWebBrowser2.Visibility = Visibility.Visible;
                                MyWebBrowser2.NavigateToString(stringToDisplay);
                            }
                        }

                    }
                }
                else
                {
                    MyWebBrowser.Visibility = Visibility.Hidden;
                    MyWebBrowser2.Visibility = Visibility.Hidden;
                    downloadButtons.Visibility = Visibility.Hidden;
                    MyDocumentPreviewer.Visibility = Visibility.Visible;
                    // The previewer reads the downloaded file from disk itself.
                    MyDocumentPreviewer.SetDocument(fn);
                }


            }
        }
        /// <summary>
        /// Handles navigation in the fallback browser control. A link with a path but no host is
        /// treated as the name of an email attachment and opened in a new tab. Any other navigation
        /// that has a URI is cancelled, so the rendered preview is never replaced. Navigations
        /// without a URI go ahead.
        /// </summary>
        private async void MyWebBrowser_OnNavigating(object sender, NavigatingCancelEventArgs e)
        {
            if (e.Uri != null && e.Uri.LocalPath != "" && e.Uri.Host == "")
            {
                e.Cancel = true;
                var itm = GridControlVersions.CurrentItem as ComDocumentVersion;
                string fileName = e.Uri.LocalPath;
                MyDocumentViewer dv = new MyDocumentViewer();
                var newTab = new DXTabItem
                {
                    Header = fileName,
                    AllowHide = DevExpress.Utils.DefaultBoolean.False,
                    Content = dv
                };
                MyDxTabControl.Items.Add(newTab);
                MyDxTabControl.SelectedItem = newTab;
                // The attachment name is escaped as one path segment; for example, "my file.pdf"
                // becomes "my%20file.pdf".
                Uri uri =
                new Uri($"{Branding.ApiBaseUri}api/downloademailattachment/{_vm.CompanyId.ToString()}/{itm.Id.ToString()}/{Uri.EscapeDataString(fileName)}");
                HttpWebRequest request = WebRequest.CreateHttp(uri);
                request.Headers.Add("Authorization: Bearer " + AuthenticationToken.AccessToken);
                WebResponse response = await request.GetResponseAsync();
                FileInfo fileInfo = new FileInfo(fileName);
                string tempFolderPath = RegistryHelper.CreateSubFolder(directoryName);
                // The attachment's original extension is kept on the GUID name, so the viewer
                // receives a file with the right extension. The extension override passed to
                // SetDocument is null.
                string fn = Path.Combine(tempFolderPath, Guid.NewGuid().ToString() + fileInfo.Extension);
                // Makes sure the sub-folder exists before the file is created; nothing happens if
                // it already exists.
                Directory.CreateDirectory(tempFolderPath);
                using (FileStream fs = new FileStream(fn, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    await response.GetResponseStream().CopyToAsync(fs);
                    fs.Close();
                }
                dv.SetDocument(fileName, fn, null);
            }
            else
            {
                if (e.Uri != null)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// When a viewer tab is removed, its open document is closed too.
        /// </summary>
        private void MyDxTabControl_OnTabRemoving(object sender, TabControlTabRemovingEventArgs e)
        {
            DXTabItem p = e.Item as DXTabItem;
            if (p?.Content is MyDocumentViewer)
            {
                MyDocumentViewer mdp = (MyDocumentViewer)p.Content;
                mdp.CloseDocumentIfAny();
            }
        }

        /// <summary>
        /// Handles link clicks in the HTML renderer. Blank links and the listed "#" command links
        /// are swallowed without any action.
        /// </summary>
        private async void MyWebBrowser_OnLinkClicked(object sender, RoutedEvenArgs<HtmlLinkClickedEventArgs> args)
        {
            if (string.IsNullOrEmpty(args.Data.Link.Trim())
                || args.Data.Link.StartsWith("#DocumentId-")
                || args.Data.Link.StartsWith("#AddMore-")
                || args.Data.Link == "#AddNote"
                || args.Data.Link == "#Edit"
                || args.Data.Link == "#CompleteTask"
                || args.Data.Link == "#DismissTask"
                || args.Data.Link.StartsWith("#ReopenUserTask-")
                || args.Data.Link.StartsWith("#CompleteUserTask-")
                || args.Data.Link.StartsWith("#ViewHistory")
                || args.Data.Link.StartsWith("#ReopenTask")
                || args.Data.Link.StartsWith("#RevokeSupervisor")
                || args.Data.Link.StartsWith("#MakeMeSupervisor")
                || args.Data.Link.StartsWith("#MakeMeParticipant")
                || args.Data.Link.StartsWith("#MakeMeParticipant"))
            {
                args.Handled = true;
                return;
            }
            // A link without a colon is taken as an attachment file name. For example,
            // "invoice.pdf" requests downloademailattachment/{company}/{version}/invoice.pdf and
            // opens the file in a new tab. Links with a colon, such as http: or mailto:, are only
            // marked handled on the event data, so they are not followed.
            if (!args.Data.Link.Contains(":"))
            {
                args.Handled = true;
                var itm = GridControlVersions.CurrentItem as ComDocumentVersion;
                string fileName = args.Data.Link;
                MyDocumentViewer dv = new MyDocumentViewer();
                var newTab = new DXTabItem
                {
                    Header = fileName,
                    AllowHide = DevExpress.Utils.DefaultBoolean.False,
                    Content = dv
                };
                MyDxTabControl.Items.Add(newTab);
                MyDxTabControl.SelectedItem = newTab;


                Uri uri = new Uri($"{Branding.ApiBaseUri}api/downloademailattachment/{_vm.CompanyId.ToString()}/{itm.Id.ToString()}/{Uri.EscapeDataString(fileName)}");
                HttpWebRequest request = WebRequest.CreateHttp(uri);
                request.Headers.Add("Authorization: Bearer " + AuthenticationToken.AccessToken);
                WebResponse response = await request.GetResponseAsync();
                FileInfo fileInfo = new FileInfo(fileName);
                string tempFolderPath = RegistryHelper.CreateSubFolder(directoryName);
                string fn = Path.Combine(tempFolderPath, Guid.NewGuid().ToString() + fileInfo.Extension);
                Directory.CreateDirectory(tempFolderPath);
                using (FileStream fs = new FileStream(fn, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    await response.GetResponseStream().CopyToAsync(fs);
                    fs.Close();
                }
                dv.SetDocument(fileName, fn, null);
            }
            else
            {
                args.Data.Handled = true;
            }
        }

        /// <summary>
        /// Does the same as the "DownloadDocument" message.
        /// </summary>
        private void BarButtonItemExtract_ItemClick(object sender, ItemClickEventArgs e)
        {
            downloadDocumentContent();
        }

        /// <summary>
        /// Downloads the full content of the current version and opens it with the application
        /// associated with its extension. The file is saved in the temporary folder path under the
        /// cleaned document name, not under a GUID inside directoryName. A later download of a
        /// document with the same name overwrites it, and a version change does not delete it.
        /// </summary>
        private  async void TableViewVersions_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e)
        {
            var itm = GridControlVersions.CurrentItem as ComDocumentVersion;
            if (itm == null)
                return;
            string dataPath = RegistryHelper.GetSettingValue(SettingNamesEnum.TempFolderPath);
            try
            {
                StartBusy();
                
                    Uri uri = new Uri($"{Branding.ApiBaseUri}api/downloaddocumentcontent/{_vm.CompanyId.ToString()}/{itm.Id.ToString()}?timespanoffset={DateTimeOffset.Now.Offset.TotalMilliseconds.ToString()}");
                    HttpWebRequest request = WebRequest.CreateHttp(uri);
                    request.Headers.Add("Authorization: Bearer " + AuthenticationToken.AccessToken);
                    WebResponse response = await request.GetResponseAsync();


                    string fileName = FileOperationHelper.GetCleanFileName(_vm.ComDocument.Name);
                    
                    string fn = Path.Combine(dataPath,fileName);
                    using (FileStream fs = new FileStream(fn, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        await response.GetResponseStream().CopyToAsync(fs);
                        fs.Close();
                    }
                    // Process.Start opens the file through the shell, so the file's extension
                    // picks the program used.
                    System.Diagnostics.Process.Start(fn);
                
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
            finally
            {
                StopBusy();
            }
        }
        /// <summary>
        /// Decodes bytes as text with StreamReader, which honours a byte order mark and otherwise
        /// reads UTF-8.
        /// </summary>
        private static string BytesToStringConverted(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                using (var streamReader = new StreamReader(stream))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }
    }
}
