/*
 * Hosts the shell shown after login. The constructor builds the view model, shows the admin
 * buttons by user kind and wires three timers. The first Loaded event creates the document
 * information pane, registers the two hot keys, opens an explorer for the starting company and
 * replays queued command lines. A hot key simulates Ctrl+C and, after a 100 ms timer, passes the
 * clipboard text through HandleCommandLineParameters as a /f or /s command. Opened views live only
 * as tab contents, which lookups such as GetExplorer scan. Short-term edits are tracked in
 * _monitoredDocuments by path, each with a watcher and a quiet-period timer that checks the file
 * in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NHotkey;
using NHotkey.Wpf;
using Nordetra.Helpers;
using Nordetra.Models;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Repository;
using Nordetra.Services;
using Nordetra.Views.Admin;
using Nordetra.Views.Main.Explorer;

namespace Nordetra.Views.Main
{
    /// <summary>
    /// The shell after login: one tab per opened view (explorer, diary, audit log, folder access,
    /// companies), the document information pane beside them, the company switch, the reminders
    /// and the global hot keys. Command lines of later starts and hot-key hits arrive through
    /// HandleCommandLineParameters.
    /// </summary>
    public partial class MainWindow
    {
        private readonly MainWindowViewModel _vm;
        /// <summary>
        /// The company chosen in the combo box. While it is null, the toolbar actions and QuickFind
        /// stop with "Select a company first."
        /// </summary>
        private long? _companyId;
        private DocumentInformationView _documentInformationView;
        /// <summary>
        /// Both hot-key timers put 100 ms between the simulated Ctrl+C and the clipboard read.
        /// </summary>
        private readonly DispatcherTimer _getQuickFindDataTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
        private readonly DispatcherTimer _getSearchDataTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
        /// <summary>
        /// The reminder list is refreshed every minute once loading has started this timer.
        /// </summary>
        private readonly DispatcherTimer _reminderTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };
        /// <summary>
        /// Keys are file paths compared case-insensitively, so two spellings differing only in
        /// letter case share one entry.
        /// </summary>
        private readonly Dictionary<string, MonitoredDocument> _monitoredDocuments = new Dictionary<string, MonitoredDocument>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Set on the first Loaded event. It lets the handler run only once and lets the company
        /// combo box open explorers only after loading.
        /// </summary>
        private bool _loaded;

        /// <summary>A document opened for a short-term edit: saving the file checks it in.</summary>
        private class MonitoredDocument
        {
            public long CompanyId;
            public long ComDocumentId;
            public FileSystemWatcher Watcher;
            public DispatcherTimer Timer;
        }

        /// <summary>
        /// A null companyId means no explorer opens on load and no company is preselected.
        /// </summary>
        public MainWindow(long? companyId)
        {
            InitializeComponent();
            _companyId = companyId;
            _vm = new MainWindowViewModel();
            // May be null when no local user matches. The kind check below then counts as neither
            // administrator kind, so every gated button collapses.
            _vm.LoggedInUser = RepositoryLocal.GetMstUser_ByUserName(AuthenticationToken.Username);
            _vm.Version = Branding.ApplicationVersion;
            _vm.EnableIncludeOtherItems = true;
            DataContext = _vm;
            // _companyId is already assigned, so a selection-changed event raised here sees no
            // change and opens nothing.
            ComboBoxCompanies.SelectedValue = companyId;

            var kind = _vm.LoggedInUser?.UserKind;
            var isSystemAdministrator = kind == UserKindsEnum.SystemAdministrator;
            // A system administrator also counts as an administrator, so that user sees both
            // groups of buttons.
            var isAdministrator = isSystemAdministrator || kind == UserKindsEnum.CompanyAdministrator;
            CompaniesButton.Visibility = StartArchivingButton.Visibility = isSystemAdministrator ? Visibility.Visible : Visibility.Collapsed;
            FolderAccessButton.Visibility = DocumentClassesButton.Visibility = FolderCategoriesButton.Visibility =
                BulkOperationsButton.Visibility = PurgeButton.Visibility = TaskImportButton.Visibility =
                    isAdministrator ? Visibility.Visible : Visibility.Collapsed;

            // These timers are wired here but started elsewhere: the hot keys start the first two
            // and Loaded starts the reminder timer.
            _getQuickFindDataTimer.Tick += GetQuickFindDataTimerOnTick;
            _getSearchDataTimer.Tick += GetSearchDataTimerOnTick;
            _reminderTimer.Tick += ReminderTimerOnTick;
        }

        /// <summary>
        /// Views that reach this window through Application.Current.MainWindow are opened only
        /// here, after App.ShowMainWindow has made it the main window.
        /// </summary>
        private async void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The flag is set before any await, so a second Loaded event raised while this one is
            // still awaiting returns at once.
            if (_loaded) return;
            _loaded = true;
            try
            {
                // The pane exists before any explorer opens or a queued command runs, so their
                // SetDocumentInformationView calls find it instead of returning false.
                _documentInformationView = new DocumentInformationView();
                DocumentInformationHost.Content = _documentInformationView;
                // A hot key already taken elsewhere only shows its message; loading continues with
                // the explorer and the queue.
                try
                {
                    RegisterQuickFindHotKey();
                    RegisterSearchHotKey();
                }
                catch (HotkeyAlreadyRegisteredException ex)
                {
                    MessageBox.Show($"ErrorMessage= {ex.Message}, ");
                }

                if (_companyId.HasValue)
                {
                    OpenExplorer(_companyId.Value, null, null, null, ConsolidatedObjectState, false);
                }
                // Command lines that arrived before loading are replayed in arrival order, after
                // the starting explorer exists, so /f and /s reuse it.
                while (App.Queue.Count > 0)
                {
                    HandleCommandLineParameters(App.Queue.Dequeue());
                }
                // The timer starts before the first fetch, so the minute-by-minute refresh still
                // runs if this first fetch throws into the catch below.
                _reminderTimer.Start();
                await _vm.GetActiveReminderList();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ExceptionHelper.GetCustomMessage(ex), "Error");
            }
        }

        /// <summary>
        /// X hides the window to the tray, where Show brings it back; the tray's Exit shuts the
        /// application down, which closes the window whatever this handler answers.
        /// </summary>
        private void MainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            // Cancelling turns every close request through this handler into a hide.
            e.Cancel = true;
            Hide();
        }

        /// <summary>
        /// Live is always included and each ticked box adds its state. Archived alone ticked gives
        /// Live|Archived; both ticked give all three flags.
        /// </summary>
        private ObjectStatesEnum ConsolidatedObjectState =>
            ObjectStatesEnum.Live
            | (_vm.IncludeArchivedItems ? ObjectStatesEnum.Archived : ObjectStatesEnum.None)
            | (_vm.IncludeDeletedItems ? ObjectStatesEnum.Deleted : ObjectStatesEnum.None);

        #region Hot keys and command lines

        public void RegisterQuickFindHotKey()
        {
            var quickFindHotKey = HotKeyHelper.GetQuickFindHotKey();
            // A null key means none is set in the preferences; the user is told and nothing is
            // registered.
            if (quickFindHotKey == null)
            {
                MessageBox.Show("Define the QuickFindHotKey by going in Preferences");
            }
            else
            {
                // The fixed name "QuickFind" lets a later call replace the binding and lets
                // releaseResources remove it by the same name.
                HotkeyManager.Current.AddOrReplace("QuickFind", quickFindHotKey.Key, quickFindHotKey.ModifierKeys, OnQuickFind);
            }
        }

        public void RegisterSearchHotKey()
        {
            var searchHotKey = HotKeyHelper.GetSearchHotKey();
            if (searchHotKey == null)
            {
                MessageBox.Show("Define the SearchHotKey by going in Preferences");
            }
            else
            {
                // Registered under "Search", the name releaseResources removes.
                HotkeyManager.Current.AddOrReplace("Search", searchHotKey.Key, searchHotKey.ModifierKeys, OnSearch);
            }
        }

        private void OnQuickFind(object sender, HotkeyEventArgs e)
        {
            // Copies the selection of the program in front; the timer reads the clipboard 100 ms
            // later on the UI thread.
            CommandHelper.SendCtrlC();
            _getQuickFindDataTimer.Start();
            e.Handled = true;
        }

        private void OnSearch(object sender, HotkeyEventArgs e)
        {
            // Same as quick find; only the timer differs, which later sends /s instead of /f.
            CommandHelper.SendCtrlC();
            _getSearchDataTimer.Start();
            e.Handled = true;
        }

        private void GetQuickFindDataTimerOnTick(object sender, EventArgs eventArgs)
        {
            // Stopped first, so each hot-key press leads to one clipboard read.
            _getQuickFindDataTimer.Stop();
            var s = CommandHelper.GetClipboardText();
            // No text on the clipboard means the hot key does nothing.
            if (s == null) return;
            // Wrapped as a command line so hot keys and later program starts share one path.
            HandleCommandLineParameters(new List<string> { "/f", s });
        }

        private void GetSearchDataTimerOnTick(object sender, EventArgs eventArgs)
        {
            _getSearchDataTimer.Stop();
            var s = CommandHelper.GetClipboardText();
            if (s == null) return;
            // The /s form asks for an exact folder-name match.
            HandleCommandLineParameters(new List<string> { "/s", s });
        }

        /// <summary>
        /// "/a file [flags]" files a document (the e-mail add-in and the PDF printer send this),
        /// "/f text" finds folders whose name contains the text, "/s text" finds the folder of that
        /// exact name. The program path may come first.
        /// </summary>
        public void HandleCommandLineParameters(IList<string> args)
        {
            try
            {
                // Restores the window even when it was hidden to the tray by closing, then brings
                // it forward.
                Visibility = Visibility.Visible;
                if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }
                Activate();

                // Checked in the order /a, /f, /s, and the first present wins. For ["prog.exe",
                // "/a", "\"a.pdf\"", "-x", "1"] the file is a.pdf with its quotes trimmed and the
                // flags are "-x 1". Switches match exactly and case-sensitively.
                var index = args.IndexOf("/a");
                // A switch needs a following value; "/f" as the last argument is ignored.
                if (index > -1 && index + 1 < args.Count)
                {
                    AddFile(args[index + 1].Trim('"'), string.Join(" ", args.Skip(index + 2)));
                    return;
                }
                index = args.IndexOf("/f");
                if (index > -1 && index + 1 < args.Count)
                {
                    // false asks for folders whose name contains the text.
                    QuickFind(args[index + 1], false);
                    return;
                }
                index = args.IndexOf("/s");
                if (index > -1 && index + 1 < args.Count)
                {
                    // true asks for an exact name match.
                    QuickFind(args[index + 1], true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ExceptionHelper.GetCustomMessage(ex), "Error");
            }
        }

        private void QuickFind(string text, bool doFullMatch)
        {
            if (!_companyId.HasValue)
            {
                MessageBox.Show("Select a company first.");
                return;
            }
            // An explorer of the current company is reused and selected. Without one, a new
            // explorer is opened and given the text to search with.
            var explorer = GetExplorer(_companyId.Value);
            if (explorer == null)
            {
                OpenExplorer(_companyId.Value, null, null, text, ConsolidatedObjectState, doFullMatch);
            }
            else
            {
                SelectTab(explorer);
                explorer.QuickFind(text, ConsolidatedObjectState, doFullMatch);
            }
        }

        /// <summary>
        /// Opens the upload dialog for the file, on the folder selected in the explorer; without one (0) the folder
        /// is chosen in the dialog's own tree.
        /// </summary>
        private void AddFile(string fileNamePath, string flags)
        {
            if (!_companyId.HasValue)
            {
                MessageBox.Show("Select a company first.");
                return;
            }
            // An explorer of another company is not consulted; with no explorer of this company
            // the id is 0.
            var comFolderId = GetExplorer(_companyId.Value)?.FolderHierarchyComFolderId ?? 0;
            var newDocumentView = new NewDocumentView(_companyId.Value, comFolderId, fileNamePath, flags, false);
            newDocumentView.Show();
        }

        #endregion

        #region Views

        private void AddTab(string header, UIElement content)
        {
            // The header holds the title and an "x" button that closes this tab.
            var headerPanel = new StackPanel { Orientation = Orientation.Horizontal };
            headerPanel.Children.Add(new TextBlock { Text = header, VerticalAlignment = VerticalAlignment.Center });
            var closeButton = new Button { Content = "x", Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(3, 0, 3, 0) };
            headerPanel.Children.Add(closeButton);
            var tab = new TabItem { Header = headerPanel, Content = content };
            // The handler captures the tab itself, so each button closes only its own tab.
            closeButton.Click += (s, e) => CloseTab(tab);
            TabControlViews.Items.Add(tab);
            // A newly added tab is always selected.
            TabControlViews.SelectedItem = tab;
        }

        /// <summary>
        /// Explorer and audit log views release their resources before removal; other views are
        /// only removed.
        /// </summary>
        private void CloseTab(TabItem tab)
        {
            (tab.Content as ExplorerView)?.ReleaseResources();
            (tab.Content as AuditEntryListView)?.ReleaseResources();
            TabControlViews.Items.Remove(tab);
        }

        private void SelectTab(UIElement content)
        {
            // Content is matched by reference; content that is in no tab leaves the selection
            // unchanged.
            var tab = TabControlViews.Items.OfType<TabItem>().FirstOrDefault(t => t.Content == content);
            if (tab != null) TabControlViews.SelectedItem = tab;
        }

        /// <summary>
        /// Yields the tab contents of type T in tab order, so LastOrDefault finds the most recently
        /// added.
        /// </summary>
        private IEnumerable<T> Views<T>() => TabControlViews.Items.OfType<TabItem>().Select(t => t.Content).OfType<T>();

        /// <summary>The selected explorer of the company, else its last opened one.</summary>
        private ExplorerView GetExplorer(long companyId)
        {
            // With company 2's explorer selected, a request for company 2 returns it. A request
            // for company 3 returns the last-added explorer of company 3, or null.
            var selected = (TabControlViews.SelectedItem as TabItem)?.Content as ExplorerView;
            if (selected != null && selected.Company == companyId)
                return selected;
            return Views<ExplorerView>().LastOrDefault(v => v.Company == companyId);
        }

        /// <summary>
        /// The company comes from the local repository; when it is unknown the name is null and the
        /// header reads just "Explorer - ".
        /// </summary>
        private static string CompanyName(long companyId) => RepositoryLocal.GetMstCompany_ById(companyId)?.Name;

        public void OpenExplorer(long companyId, long? comFolderId, long? comDocumentId, string quickFindSearchString, ObjectStatesEnum consolidatedObjectState, bool doFullMatch = false)
        {
            var explorer = new ExplorerView(companyId, comFolderId, comDocumentId, quickFindSearchString, consolidatedObjectState, doFullMatch);
            // Always adds a new tab, even when an explorer of this company is already open.
            AddTab("Explorer - " + CompanyName(companyId), explorer);
        }

        public void OpenAuditLog(long companyId, long? comFolderId, long? comDocumentId)
        {
            AddTab("Audit log - " + CompanyName(companyId), new AuditEntryListView(companyId, comFolderId, comDocumentId));
        }

        public void AddCompany(long companyId)
        {
            _vm.AddCompany(companyId);
        }

        public async Task<bool> SetDocumentInformationView(long? companyId, long? comDocumentId)
        {
            // Before Loaded has built the pane there is nothing to update, and false is returned.
            if (_documentInformationView == null)
                return false;
            return await _documentInformationView.SetActiveDocument2(companyId, comDocumentId);
        }

        /// <summary>For constructors, which cannot wait: the pane is updated in the background.</summary>
        public async void SetDocumentInformationViewFromConstructor(long? companyId, long? comDocumentId)
        {
            // An async void method cannot hand exceptions to its caller, so they are shown here.
            try
            {
                await SetDocumentInformationView(companyId, comDocumentId);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ExceptionHelper.GetCustomMessage(ex), "Error");
            }
        }

        public async Task<bool> SetActiveFolder(long companyId, long comFolderId, long? comTaskId)
        {
            var explorer = GetExplorer(companyId);
            // False when the company has no explorer; the short-circuit skips the call then.
            return explorer != null && await explorer.SetActiveFolder(comFolderId, comTaskId);
        }

        public async Task<bool> AddComDocument(long companyId, long comFolderId, long comDocumentId)
        {
            // The list is copied before looping, and every explorer of the company receives the
            // document in turn.
            foreach (var explorer in Views<ExplorerView>().Where(v => v.Company == companyId).ToList())
            {
                await explorer.AddComDocument(comFolderId, comDocumentId);
            }
            return true;
        }

        public async Task<bool> GotoFolder(long companyId, long comFolderId)
        {
            var explorer = GetExplorer(companyId);
            if (explorer == null)
            {
                // A new explorer opened at the folder counts as success at once, without waiting
                // for its load.
                OpenExplorer(companyId, comFolderId, null, null, ConsolidatedObjectState, false);
                return true;
            }
            SelectTab(explorer);
            // The explorer's tab is selected before it moves, so the user sees the navigation.
            return await explorer.GotoFolder(comFolderId, null, ConsolidatedObjectState);
        }

        public async Task<bool> AddComDocumentAndGoto(long companyId, long comFolderId, long comDocumentId)
        {
            var explorer = GetExplorer(companyId);
            if (explorer == null)
            {
                // The new explorer is given both ids to show at load; true is returned without
                // waiting.
                OpenExplorer(companyId, comFolderId, comDocumentId, null, ConsolidatedObjectState, false);
                return true;
            }
            SelectTab(explorer);
            return await explorer.AddComDocumentAndGoto(comDocumentId);
        }

        #endregion

        #region Open and monitor documents

        /// <summary>
        /// Downloads the latest content with the asked access (Readonly, ShortTerm or Checkedout)
        /// into a fresh temp folder and opens it with its program. A file opened for a short-term
        /// edit is watched: when it is saved it is checked in as a new version.
        /// </summary>
        public async Task<bool> OpenFile(long companyId, long comDocumentId, string requiredAccessType, PseudoComDocument2 pseudoComDocument = null, string purpose = null)
        {
            try
            {
                // Callers that already hold the document pass it in to save this fetch.
                if (pseudoComDocument == null)
                {
                    pseudoComDocument = await RepositoryServer.GetPseudoComDocument2_ById(companyId, comDocumentId);
                }
                var tempPath = RegistryHelper.GetSettingValue(SettingNamesEnum.TempFolderPath);
                // The offset is sent in milliseconds: UTC+2 gives 7200000. The purpose defaults to
                // "ViewedDocument".
                var uri = new Uri(Branding.ApiBaseUri + "api/downloaddocumentlatestcontent/" + companyId + "/" + comDocumentId + "/" + requiredAccessType
                                  + "?timespanoffset=" + DateTimeOffset.Now.Offset.TotalMilliseconds + "&purpose=" + (purpose ?? "ViewedDocument"));
                var request = WebRequest.CreateHttp(uri);
                request.Method = "POST";
                request.Headers.Add("Authorization", "Bearer " + AuthenticationToken.AccessToken);
                // The body "machine name,temp path" is written and the request stream closed
                // before the response is awaited.
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(Environment.MachineName + "," + tempPath);
                }
                // HttpWebRequest turns an error status into a WebException, which the catch below
                // shows before returning false.
                var response = await request.GetResponseAsync();

                // The cleaned document name is the local file name, and FileMode.Create replaces a
                // file of that name in the folder.
                var fn = Path.Combine(tempPath, FileOperationHelper.GetCleanFileName(pseudoComDocument.Name));
                using (var fs = new FileStream(fn, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    await response.GetResponseStream().CopyToAsync(fs);
                }
                if (pseudoComDocument.ModificationDateTime.HasValue)
                {
                    // The server's modification time, converted to local time, becomes the file's
                    // last write time.
                    File.SetLastWriteTime(fn, pseudoComDocument.ModificationDateTime.Value.LocalDateTime);
                }
                // The access string is compared to enum names. A Readonly file is marked
                // read-only, a ShortTerm file is watched, and Checkedout gets neither.
                if (requiredAccessType == RequiredAccessTypesEnum.Readonly.ToString())
                {
                    File.SetAttributes(fn, FileAttributes.ReadOnly);
                }
                else if (requiredAccessType == RequiredAccessTypesEnum.ShortTerm.ToString())
                {
                    // The watch starts before the program opens the file, so its first save is
                    // seen.
                    Monitor(companyId, comDocumentId, fn);
                }
                // The file opens with the program registered for its type; this method does not
                // wait for that program.
                System.Diagnostics.Process.Start(fn);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ExceptionHelper.GetCustomMessage(ex), "Error");
                return false;
            }
        }

        private void Monitor(long companyId, long comDocumentId, string fileName)
        {
            // An earlier watch on the same path is dropped first, so each file has at most one
            // watcher and one timer.
            StopMonitoring(fileName);
            var monitored = new MonitoredDocument
            {
                CompanyId = companyId,
                ComDocumentId = comDocumentId,
                Watcher = new FileSystemWatcher(Path.GetDirectoryName(fileName), Path.GetFileName(fileName))
                {
                    NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.Size
                },
                // Programs write a file in several steps: check in once it has been quiet for 2 s.
                Timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) }
            };
            // Watcher events arrive off the UI thread; BeginInvoke moves them to the dispatcher,
            // where the DispatcherTimer belongs.
            monitored.Watcher.Changed += (s, e) => Dispatcher.BeginInvoke(new Action(() =>
            {
                // Each change restarts the 2 s countdown. Saves at 0 s, 1 s and 2.5 s lead to one
                // check-in at 4.5 s.
                monitored.Timer.Stop();
                monitored.Timer.Start();
            }));
            monitored.Timer.Tick += async (s, e) =>
            {
                // Stopped first, so a slow upload cannot let the same tick fire again.
                monitored.Timer.Stop();
                // Monitoring ends only after a successful check-in. After a failure the watcher
                // stays, and the next save tries again.
                if (await CheckIn(monitored, fileName))
                {
                    StopMonitoring(fileName);
                }
            };
            // The entry is stored before events are enabled, so a quick change already finds it
            // registered.
            _monitoredDocuments[fileName] = monitored;
            monitored.Watcher.EnableRaisingEvents = true;
        }

        private void StopMonitoring(string fileName)
        {
            MonitoredDocument monitored;
            // An unknown path is ignored, so this is harmless to call twice.
            if (!_monitoredDocuments.TryGetValue(fileName, out monitored))
                return;
            monitored.Timer.Stop();
            monitored.Watcher.EnableRaisingEvents = false;
            // The watcher is disposed here; the timer is only stopped and dropped with the entry.
            monitored.Watcher.Dispose();
            _monitoredDocuments.Remove(fileName);
        }

        /// <summary>Uploads the saved file as the next version of the document (reuploaddocument).</summary>
        private async Task<bool> CheckIn(MonitoredDocument monitored, string fileName)
        {
            try
            {
                var versions = await RepositoryServer.GetComDocumentVersions_ByComDocumentId(monitored.CompanyId, monitored.ComDocumentId);
                // The upload is addressed to the Id of the version with the highest
                // DocumentVersion.
                var latest = versions.MaxBy(p => p.DocumentVersion);
                using (var httpClient = new HttpClient())
                using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var content = new MultipartFormDataContent();
                    var fileInfo = new FileInfo(fileName);
                    content.Add(new StreamContent(stream), "file", fileInfo.Name, new { fullNamePath = Uri.EscapeDataString(fileInfo.FullName) });
                    var request = new HttpRequestMessage(HttpMethod.Post,
                        new Uri(Branding.ApiBaseUri + "api/reuploaddocument/" + monitored.CompanyId + "/" + latest.Id)) { Content = content };
                    request.Headers.Add("Authorization", "Bearer " + AuthenticationToken.AccessToken);
                    var response = await httpClient.SendAsync(request);
                    if (!response.IsSuccessStatusCode)
                    {
                        // A rejected upload becomes an exception, caught below as an error message
                        // and false.
                        throw new Exception(response.ReasonPhrase);
                    }
                }
                // After a successful upload, the pane is refreshed to list the new version.
                await SetDocumentInformationView(monitored.CompanyId, monitored.ComDocumentId);
                return true;
            }
            catch (IOException)
            {
                // still held by the program that saves it: the next change tries again
                return false;
            }
            catch (Exception ex)
            {
                // Any other failure is shown; the watch stays, so a later save retries.
                MessageBox.Show(ExceptionHelper.GetCustomMessage(ex), "Error Uploaing the Changes!");
                return false;
            }
        }

        /// <summary>
        /// True while any short-term file is still being watched, that is, not yet checked in
        /// successfully.
        /// </summary>
        public bool AreAnyDocumentsMonitored()
        {
            return _monitoredDocuments.Count > 0;
        }

        #endregion

        #region Tool bar

        private long? SelectedCompanyId()
        {
            // The message and the null result come together; callers only check HasValue.
            if (!_companyId.HasValue)
            {
                MessageBox.Show("Select a company first.");
            }
            return _companyId;
        }

        private void ComboBoxCompanies_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null or non-long value, or the company already current, changes nothing.
            if (!(ComboBoxCompanies.SelectedValue is long companyId) || companyId == _companyId)
                return;
            _companyId = companyId;
            // Before loading, only the id is recorded and Loaded opens the explorer. Afterwards an
            // explorer opens only if the company has none yet.
            if (_loaded && GetExplorer(companyId) == null)
            {
                OpenExplorer(companyId, null, null, null, ConsolidatedObjectState, false);
            }
        }

        private void ExplorerButton_OnClick(object sender, RoutedEventArgs e)
        {
            var companyId = SelectedCompanyId();
            if (companyId.HasValue)
                OpenExplorer(companyId.Value, null, null, null, ConsolidatedObjectState, false);
        }

        private void DiaryButton_OnClick(object sender, RoutedEventArgs e)
        {
            var companyId = SelectedCompanyId();
            if (companyId.HasValue)
                AddTab("Diary - " + CompanyName(companyId.Value), new DiaryView(companyId.Value));
        }

        private void AuditLogButton_OnClick(object sender, RoutedEventArgs e)
        {
            var companyId = SelectedCompanyId();
            if (companyId.HasValue)
                OpenAuditLog(companyId.Value, null, null);
        }

        /// <summary>The explorers show archived and deleted items only while these boxes are ticked.</summary>
        private void IncludeItems_OnClick(object sender, RoutedEventArgs e)
        {
            // Each open explorer reloads with the flags recomputed from both boxes.
            foreach (var explorer in Views<ExplorerView>())
            {
                explorer.ReloadNode(ConsolidatedObjectState);
            }
        }

        /// <summary>The rights on the folder selected in the company's explorer.</summary>
        private async void FolderAccessButton_OnClick(object sender, RoutedEventArgs e)
        {
            var companyId = SelectedCompanyId();
            if (!companyId.HasValue) return;
            var folderAccessView = new FolderAccessView();
            // The company is set before the tab is added and before the folder load below.
            folderAccessView.SetCompany(companyId.Value);
            folderAccessView.NewMessage += async (s, args) =>
            {
                // A folder link of the tab ("GotoNode", folder id) goes to the folder in the company's explorer.
                if (args.Message != "GotoNode") return;
                try
                {
                    // The first parameter is read as the folder id; a value that cannot be
                    // converted lands in the catch.
                    await GotoFolder(companyId.Value, Convert.ToInt64(args.Params[0]));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ExceptionHelper.GetCustomMessage(ex), "Error");
                }
            };
            AddTab("Folder access - " + CompanyName(companyId.Value), folderAccessView);
            // The folder comes from the company's explorer tree. With no explorer, or no folder
            // selected, the tab opens without a folder.
            var comFolderId = GetExplorer(companyId.Value)?.FolderHierarchyComFolderId;
            if (comFolderId.HasValue)
            {
                try
                {
                    await folderAccessView.SetActiveFolder2(companyId.Value, comFolderId.Value);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ExceptionHelper.GetCustomMessage(ex), "Error");
                }
            }
        }

        private void DocumentClassesButton_OnClick(object sender, RoutedEventArgs e)
        {
            var companyId = SelectedCompanyId();
            if (companyId.HasValue)
                new MaintainDocumentClassView(companyId.Value, null) { Owner = this }.ShowDialog();
        }

        private void FolderCategoriesButton_OnClick(object sender, RoutedEventArgs e)
        {
            var companyId = SelectedCompanyId();
            if (companyId.HasValue)
                new MaintainFolderCategoryAttributesView(companyId.Value, null) { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Carries the chosen operation out on the explorer's selected documents (tasks when all are of a task class),
        /// else on the folder selected in its tree. Most actions read one id, so documents are posted one by one.
        /// </summary>
        private async void BulkOperationsButton_OnClick(object sender, RoutedEventArgs e)
        {
            var companyId = SelectedCompanyId();
            var explorer = companyId.HasValue ? GetExplorer(companyId.Value) : null;
            if (explorer == null) return;
            var documents = explorer.ElementDocuments.SelectedItems.Cast<PseudoComDocument2>().ToList();
            var comFolderId = explorer.FolderHierarchyComFolderId;
            // The dialog mode is 2 with no selected documents, 1 when all are tasks, else 0. Three
            // documents of which two are tasks give 0.
            var view = new BulkOperationsFileFolderView(companyId.Value, documents.Count == 0 ? 2
                : documents.All(d => d.ActionOnModification == (int)ActionOnModificationEnum.Task) ? 1 : 0) { Owner = this };
            // Cancelling the dialog posts nothing.
            if (view.ShowDialog() != true) return;
            var vm = view._vm;
            var op = vm.PerformOperation;
            try
            {
                // Folder operations are chosen by exact operation name and post once for the
                // tree's selected folder.
                if (op == "Change Folder Color") await PostToCompany(companyId.Value, "UpdateFolderColor", new { comFolderId = comFolderId.ToString(), comIconId = vm.ComIconId.ToString() });
                else if (op == "Archive Folders") await PostToCompany(companyId.Value, "ArchiveComFolder", new { comFolderId });
                else if (op == "Delete Folders") await PostToCompany(companyId.Value, "DeleteComFolder", new { comFolderId });
                else if (op == "Delink Folders") await PostToCompany(companyId.Value, "DelinkFolders", new { comFolderId = comFolderId.ToString() });
                // Each document gets its own post. For "Delete Documents" on three documents,
                // three posts with one id each are sent. A failing post ends the loop, and the
                // remaining documents are skipped.
                foreach (var comDocumentId in documents.Select(d => d.Id.ToString()))
                {
                    if (op == "Change Document Class") await PostToCompany(companyId.Value, "UpdateDocumentClass", new { comDocumentId, comDocumentClassId = vm.ComDocumentClassId.ToString() });
                    else if (op == "Archive Documents" || op == "Archive Tasks") await PostToCompany(companyId.Value, "ArchiveComDocuments", new { comDocumentIds = comDocumentId });
                    else if (op == "Delete Documents") await PostToCompany(companyId.Value, "DeleteComDocuments", new { comDocumentIds = comDocumentId });
                    else if (op == "Change Task Owner") await PostToCompany(companyId.Value, "ChangeTaskOwner", new { comDocumentId, ComuserSid = vm.UserSid });
                    else if (op == "Change Task Supervisor") await PostToCompany(companyId.Value, "ChangeTaskSupervisor", new { comDocumentId, ComuserSid = vm.UserSid });
                    else if (op == "Add Participant") await PostToCompany(companyId.Value, "AddAsParticipant", new { comDocumentId, ComuserSid = vm.UserSid });
                    else if (op == "Change Task Kind") await PostToCompany(companyId.Value, "ChangeTaskKind", new { comDocumentId, taskKind = vm.TaskKindVal.ToString() });
                    else if (op == "Change Task Priority") await PostToCompany(companyId.Value, "ChangeTaskPriority", new { comDocumentId, taskPriority = vm.TaskPriorityVal.ToString() });
                }
                // The explorer is reloaded with its own object states, then the folder is
                // reselected so its list shows the result.
                explorer.ReloadNode(explorer.ConsolidatedObjectState);
                if (comFolderId.HasValue) await explorer.SetActiveFolder(comFolderId.Value, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ExceptionHelper.GetCustomMessage(ex), "Error");
            }
        }

        /// <summary>Purges the explorer's selected documents, else the folder selected in its tree; the service purges only deleted ones.</summary>
        private async void PurgeButton_OnClick(object sender, RoutedEventArgs e)
        {
            var companyId = SelectedCompanyId();
            var explorer = companyId.HasValue ? GetExplorer(companyId.Value) : null;
            if (explorer == null) return;
            var documents = explorer.ElementDocuments.SelectedItems.Cast<PseudoComDocument2>().ToList();
            var comFolderId = explorer.FolderHierarchyComFolderId;
            if (new PurgeFileFolderView(companyId.Value) { Owner = this }.ShowDialog() != true) return;
            try
            {
                if (documents.Count > 0)
                    await PostToCompany(companyId.Value, "PurgeDocument", new { comDocumentId = string.Join(",", documents.Select(d => d.Id)) });
                else
                    await PostToCompany(companyId.Value, "PurgeFolder", new { comFolderId = comFolderId.ToString() });
                explorer.ReloadNode(explorer.ConsolidatedObjectState);
                if (comFolderId.HasValue) await explorer.SetActiveFolder(comFolderId.Value, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ExceptionHelper.GetCustomMessage(ex), "Error");
            }
        }

        /// <summary>Posts the body as JSON to the company service's action, as the explorer's archive and delete do.</summary>
        private static async Task PostToCompany(long companyId, string action, object body)
        {
            // The request goes to the action path relative to the company's data service client.
            var em = App.EntityManagerProvider.GetCompany(companyId);
            var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(body), System.Text.Encoding.UTF8, "application/json");
            var response = await em.DataService.HttpClient.PostAsync(action, content);
            // Any non-success status becomes an exception carrying the reason phrase, for callers
            // to show.
            if (!response.IsSuccessStatusCode)
                throw new Exception(response.ReasonPhrase);
        }

        private void TaskImportButton_OnClick(object sender, RoutedEventArgs e)
        {
            var companyId = SelectedCompanyId();
            if (companyId.HasValue)
                new TaskImportView(companyId.Value) { Owner = this }.ShowDialog();
        }

        private void CompaniesButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Only one companies tab is kept; pressing again reselects it.
            var companyListView = Views<CompanyListView>().FirstOrDefault();
            if (companyListView != null)
                SelectTab(companyListView);
            else
                AddTab("Companies", new CompanyListView());
        }

        private void StartArchivingButton_OnClick(object sender, RoutedEventArgs e)
        {
            _vm.StartArchiving();
        }

        private void PreferencesButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The preferences dialog receives the current company, which may be null.
            new MaintainPreferences(_companyId) { Owner = this }.ShowDialog();
        }

        private void AboutButton_OnClick(object sender, RoutedEventArgs e)
        {
            new AboutUsView { Owner = this }.ShowDialog();
        }

        private async void ReminderTimerOnTick(object sender, EventArgs e)
        {
            try
            {
                // A failed refresh is swallowed so a server hiccup never shows a dialog each
                // minute.
                await _vm.GetActiveReminderList();
            }
            catch (Exception)
            {
                // the next tick tries again
            }
        }

        #endregion

        /// <summary>Stops the timers, hot keys, watchers and views before a logout.</summary>
        public void releaseResources()
        {
            // The timers stop first, so no tick runs during teardown.
            _reminderTimer.Stop();
            _getQuickFindDataTimer.Stop();
            _getSearchDataTimer.Stop();
            // The hot keys are removed by the names they were registered under.
            HotkeyManager.Current.Remove("QuickFind");
            HotkeyManager.Current.Remove("Search");
            // The keys are copied because StopMonitoring removes entries from the dictionary being
            // looped over.
            foreach (var fileName in _monitoredDocuments.Keys.ToList())
            {
                StopMonitoring(fileName);
            }
            // The tabs are copied for the same reason: CloseTab removes each tab from the items
            // collection.
            foreach (var tab in TabControlViews.Items.OfType<TabItem>().ToList())
            {
                CloseTab(tab);
            }
            _documentInformationView?.ReleaseResources();
        }
    }
}
