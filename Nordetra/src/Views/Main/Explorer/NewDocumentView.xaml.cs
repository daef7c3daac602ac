/*
 * Lets the user file one local file as a new document. The user picks a target folder in an
 * embedded folder tree, chooses a document class, and fills in the description, document date and
 * class attributes in a property grid. Init builds the view model and the folder tree, and
 * messages from the tree retarget the document and reload its attribute choices. Every edit to the
 * class, description, date or a grid cell asks the view model to rebuild the document name. Insert
 * validates the input, posts the file and its metadata as multipart form data, then either returns
 * the new id as a dialog result or hands it to the main window. Cancel rolls back changes, and
 * closing is refused while the company's repository still has pending changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using DevExpress.Mvvm.Native;
using DevExpress.Spreadsheet;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.PropertyGrid;
using Newtonsoft.Json;
using Nordetra.Helpers;
using Nordetra.Models;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Repository;
using Nordetra.Services;
using Nordetra.ViewModels;
using Nordetra.Views.Admin;
using System.Net.Http.Formatting;
using System.Data.OleDb;
using System.Globalization;
using System.Net.Http.Handlers;
using System.Runtime.InteropServices.ComTypes;
using System.Web;
using MsgReader.Outlook;

namespace Nordetra.Views.Main.Explorer
{
    /// <summary>
    /// Interaction logic for NewDocumentView.xaml
    /// </summary>
    public partial class NewDocumentView : DXWindow
    {
        /// <summary>
        /// Created in Init and hosted in GridFolderSelector; its NewMessage events drive
        /// MessageReceived, and OnClosed unhooks and releases it.
        /// </summary>
        private FolderHierarchyView folderHierarchyView;
        private readonly NewDocumentViewModel _vm;
        private MstUser _loggedInUser;
        /// <summary>
        /// Company the window works on; set by Init and used by every later repository call, so
        /// GotoFolder and MessageReceived rely on Init having stored it first.
        /// </summary>
        private long CompanyId;

        /// <summary>
        /// One-shot timer: Reactivate stops it on its first tick, so each Start gives exactly one
        /// Activate about 100 ms later.
        /// </summary>
        private DispatcherTimer dispatcherTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(100)
        };

        public event EventHandler<MessageEventArgs> NewMessage;

        /// <summary>
        /// Set to the server-assigned id just before DialogResult becomes true, so it is only
        /// meaningful after a successful upload in dialog mode.
        /// </summary>
        public long ComDocumentId;
        /// <summary>
        /// Searched case-insensitively for the /SDWd and /FMWd switches, which decide whether the
        /// file's directory is deleted after upload or moved away on cancel; null means neither
        /// applies.
        /// </summary>
        public string Flags;
        /// <summary>
        /// Chooses how the window ends: in dialog mode it sets DialogResult, otherwise it hands the
        /// new document to the main window and closes itself.
        /// </summary>
        private bool IsDialog;
        public NewDocumentView(long companyId, long comFolderId, string fileNamePath, string flags, bool isDialog)
        {
            try
            {
                // Init is async void and is not awaited, so the constructor returns while the
                // user, folder and tree are still loading; Flags is assigned only after that call
                // starts.
                InitializeComponent();
                IsDialog = isDialog;
                _vm = new NewDocumentViewModel();
                dispatcherTimer.Tick += Reactivate;
                // The view model can ask for its own closing, which still passes through
                // NewDocumentView_OnClosing and its pending-changes check.
                _vm.OnRequestClose += (s, e) => Close();
                DataContext = _vm;
                Init(companyId, comFolderId, fileNamePath);
                Loaded += Form_Loaded;
                Flags = flags;
            }
            catch (Exception ex)
            {
                // Any construction failure is only reported, so the window object still exists,
                // possibly half-initialised.
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        private void Reactivate(object sender, EventArgs eventArgs)
        {
            try
            {
                // Stopping before Activate keeps the timer from re-activating the window every 100
                // ms.
                dispatcherTimer.Stop();
                Activate();
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Hides the title-bar close button and makes it ignore clicks, which leaves the Insert
            // and Cancel buttons as the usual ways out of the window.
            var button = (Button)LayoutHelper.FindElementByName(this, ButtonParts.PART_CloseButton.ToString());
            button.IsHitTestVisible = false;
            button.Opacity = 0;
        }
        public async void MessageReceived(object sender, MessageEventArgs e)
        {
            try
            {
                // Only the folder tree's node-change message is handled; every other message is
                // ignored.
                if (e.Message == "FolderHierarchy_NodeChangedTimerTick")
                {
                    // The first parameter carries the new folder id; a value that does not parse
                    // as a long throws and is reported by the catch below.
                    var folderId = long.Parse(e.Params[0].ToString());
                    // Before the view model has a pseudo document there is nothing to retarget, so
                    // the folder change is ignored.
                    if (_vm.PseudoComDocument != null)
                    {
                        _vm.ComFolder = await RepositoryComFolder.FetchFolder(CompanyId, folderId);
                        _vm.PseudoComDocument.ComFolderId = folderId;
                        // The possible values are reloaded for the new folder before the attribute
                        // dictionary is rebuilt, and pGrid shows the rebuilt entries only after
                        // InvalidateData.
                        _vm.PossibleValuesDictionary = await RepositoryServer.GetListOfPossibleValues(CompanyId, folderId);
                        _vm.FillAttributeDictionary();
                        pGrid.InvalidateData();
                    }
                }
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }
        /// <summary>
        /// Moves the tree to the folder first and then refetches it for the view model; there is no
        /// try/catch, so failures surface through the async void method.
        /// </summary>
        public async void GotoFolder(long comFolderId)
        {
            await folderHierarchyView.GotoFolder(comFolderId, false);
            _vm.ComFolder = await RepositoryComFolder.FetchFolder(CompanyId, comFolderId);
            if (_vm.PseudoComDocument != null)
            {
                _vm.PseudoComDocument.ComFolderId = comFolderId;
            }
        }
        public async void Init(long companyId, long comFolderId, string fileNamePath)
        {
            try
            {
                // The wait indicator covers the whole load, and the finally block hides it again
                // on success or failure.
                _vm.IsWaitIndicatorVisible = true;
                CompanyId = companyId;
                _vm.CompanyId = companyId;

                _loggedInUser = await RepositoryServer.GetMstUser_ByUserName(AuthenticationToken.Username);
                _vm.Init(companyId, comFolderId, fileNamePath);

                // Only a positive folder id is fetched; zero or a negative id leaves ComFolder as
                // _vm.Init set it.
                if (comFolderId > 0)
                {
                    _vm.ComFolder = await RepositoryComFolder.FetchFolder(companyId, comFolderId);
                }
                folderHierarchyView = new FolderHierarchyView(companyId, nameof(NewDocumentView), ObjectStatesEnum.Live);
                // The handler is attached before GotoFolder so that node-change messages raised
                // while navigating already reach MessageReceived.
                folderHierarchyView.NewMessage += MessageReceived;
                folderHierarchyView.InitRootFolders();
                await folderHierarchyView.GotoFolder(comFolderId, false);
                GridFolderSelector.Children.Add(folderHierarchyView);
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
            finally
            {
                _vm.IsWaitIndicatorVisible = false;
            }
        }
        private void NewDocumentView_OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                // Any pending repository change for the company cancels the close, and this check
                // also applies to the Close calls made after an upload or a cancel.
                if (RepositoryContext.HasChanges(_vm.CompanyId))
                {
                    MessageBox.Show("Kindly complete the operation before closing this window");
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }
        /// <summary>
        /// Returns false only for a mandatory class attribute whose string, integer, date and
        /// boolean values are all null. The message names the attribute. With no class selected,
        /// every entry passes, and any exception is reported and counts as invalid.
        /// </summary>
        public bool ValidateDictionaryEntry(KeyValuePair<string, object> dictionaryEntry)
        {
            try
            {
                if (_vm.ComDocumentClass == null)
                {
                    return true;
                }
                var strPropertyPath = pGrid.SelectedPropertyPath;
                var selectedComDocumentAttribute = dictionaryEntry.Value as PseudoComDocumentAttribute;
                // Matches the class attribute by ComAttributeId alone; attributes that the class
                // does not define pass unchecked.
                var comDocumentClassAttr =
                    _vm.ComDocumentClass.ComDocumentClassAttributes.FirstOrDefault(
                        q => q.ComAttributeId == selectedComDocumentAttribute.ComAttributeId);
                if (comDocumentClassAttr != null)
                {
                    if (comDocumentClassAttr.IsMandatory)
                    {
                        if (selectedComDocumentAttribute.StringValue == null &&
                            selectedComDocumentAttribute.IntegerValue == null &&
                            selectedComDocumentAttribute.DateTimeValue == null &&
                            selectedComDocumentAttribute.BooleanValue == null)
                        {
                            var msg = $"The value for attribute {comDocumentClassAttr.ComAttribute.Name} is required";
                            MessageBox.Show(msg);
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
                return false;
            }
        }
        /// <summary>
        /// Checks the entries in dictionary order and stops at the first failure, so the user sees
        /// at most one missing-value message per attempt.
        /// </summary>
        public bool ValidateDocumentAttributeDictionary()
        {
            try
            {
                // Iterates over a snapshot of the dictionary, so the loop works on a fixed list of
                // entries.
                var dictionaryList = _vm.DocumentAttributeDictionary.ToList();
                foreach (var dictionaryEntry in dictionaryList)
                {
                    var flagAttributeValue = ValidateDictionaryEntry(dictionaryEntry);
                    if (!flagAttributeValue)
                    {
                        // The grid is redrawn on both the failing and the passing path.
                        pGrid.InvalidateData();
                        return false;
                    }
                }
                pGrid.InvalidateData();
                return true;
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
                return false;
            }
        }

        /// <summary>
        /// Runs the checks in a fixed order (class, folder kind, description, size, attributes),
        /// and each failure returns before any upload starts. On success it posts the file with its
        /// metadata. The response handling runs off the UI thread, and a non-success status is
        /// turned into an exception that reaches the catch below.
        /// </summary>
        private async void ElementInsertButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A class id of 0 means no class is chosen; focus moves to the class selector so
                // the user can pick one.
                if (_vm.PseudoComDocument.ComDocumentClassId == 0)
                {
                    MessageBox.Show(this, "Select the required DocumentClass in order to file this document!", "Validation Error");
                    Documentclass.Focus();
                    return;
                }

                // Only folders whose FolderKind is 4, 7, 8 or 9 accept new documents; every other
                // kind is refused.
                if (!(_vm.ComFolder.FolderKind == 4
                    || _vm.ComFolder.FolderKind == 7
                    || _vm.ComFolder.FolderKind == 9
                    || _vm.ComFolder.FolderKind == 8))
                {
                    MessageBox.Show("Documents cannot be added to this type of folder!");
                    return;
                }

                if (_vm.PseudoComDocument.Description == null || _vm.PseudoComDocument.Description.Trim() == "")
                {
                    MessageBox.Show(this, "Description is required!", "Validation Error");
                    return;
                }

                // Zero-byte files are refused before the upload starts.
                if (_vm.PseudoComDocument.DocumentSize == 0)
                {
                    MessageBox.Show(this, $"The file {_vm.PseudoComDocument.Description} is of 0 Byte(s) size. So, can not be uploaded!", "Validation Error");
                    return;
                }
                var flagAttributeValue = ValidateDocumentAttributeDictionary();
                if (!flagAttributeValue) return;

                _vm.IsWaitIndicatorVisible = true;

                HttpClient client = HttpClientFactory.Create();
                // An infinite timeout means a large upload is never cut off by the client; the
                // request ends only when the server answers or the connection fails.
                client.Timeout = Timeout.InfiniteTimeSpan;
                HttpRequestMessage message = new HttpRequestMessage();
                MultipartFormDataContent content = new MultipartFormDataContent();
                message.Method = HttpMethod.Post;
                message.Content = content;
                message.Headers.Add("Authorization", "Bearer " + AuthenticationToken.AccessToken);
                // The company id is part of the route, and the bearer token is sent with this
                // request only.
                message.RequestUri = new Uri($"{Branding.ApiBaseUri}api/uploaddocument/{_vm.CompanyId.ToString()}");

                var StreamFile = new FileInfo(_vm.FileNamePath);
                var comDocumentClass = RepositoryLocal.GetComDocumentClass_ByName(CompanyId, "Unclassified");
                var comDocumentClassId = comDocumentClass.Id;

                FileStream filestream = new FileStream(_vm.FileNamePath, FileMode.Open);
                string fileName = Path.GetFileName(_vm.FileNamePath);
                var comFolderId = _vm.PseudoComDocument.ComFolderId;
                // Dates are sent in UTC in the sortable "s" format (yyyy-MM-ddTHH:mm:ss) with the
                // invariant culture, so the string does not depend on the user's regional
                // settings.
                var creationDateTime = _vm.CreationDateTime.ToUniversalTime().ToString("s", CultureInfo.InvariantCulture);
                var modificationDateTime = _vm.ModificationDateTime.ToUniversalTime().ToString("s", CultureInfo.InvariantCulture);

                filestream.Seek(0, SeekOrigin.Begin);
                // Builds the Tags payload: one attributeId/value pair per attribute that has at
                // least one non-null value.
                var dict = new List<MyDictionary>(); //this will prepare key-value pairs to be posted to api
                foreach (var dictEntry in _vm.DocumentAttributeDictionary)
                {
                    var attribute = dictEntry.Value as PseudoComDocumentAttribute;
                    if (attribute.StringValue == null && attribute.BooleanValue == null && attribute.IntegerValue == null && attribute.DateTimeValue == null) continue;
                    // The type id decides which field is sent: 0 uses StringValue, 3 IntegerValue,
                    // 2 BooleanValue and 1 DateTimeValue. An attribute with any other type id adds
                    // nothing.
                    if (attribute.ComAtomicDataTypeId == 0)
                    {
                        dict.Add(new MyDictionary { attributeId = attribute.ComAttributeId, value = attribute.StringValue != null ? attribute.StringValue : "" });
                    }

                    if (attribute.ComAtomicDataTypeId == 3)
                    {
                        dict.Add(new MyDictionary { attributeId = attribute.ComAttributeId, value = attribute.IntegerValue == null ? "" : attribute.IntegerValue.ToString() });
                    }
                    if (attribute.ComAtomicDataTypeId == 2)
                    {
                        // Booleans are sent as "1" or "0"; for example, an attribute with type id
                        // 2 and BooleanValue true becomes {attributeId: id, value: "1"}.
                        dict.Add(new MyDictionary { attributeId = attribute.ComAttributeId, value = attribute.BooleanValue == null ? "" : Convert.ToInt32(attribute.BooleanValue).ToString() });
                    }
                    if (attribute.ComAtomicDataTypeId == 1)
                    {
                        dict.Add(new MyDictionary { attributeId = attribute.ComAttributeId, value = attribute.DateTimeValue == null ? "" : attribute.DateTimeValue.Value.ToUniversalTime().ToString("s", CultureInfo.InvariantCulture) });
                    }
                }

                // The pair list is serialized to JSON and then percent-encoded into the Tags form
                // value.
                var tmp = JsonConvert.SerializeObject(dict);
                // Every string value is percent-encoded, and the receiver must unescape it; the
                // /SDWd cleanup below does the same for FullNamePath. The class and folder ids are
                // sent as plain numbers.
                var formValues = new
                {
                    SelectedNodePath = Uri.EscapeDataString(fileName),
                    ComDocumentClassId = _vm.PseudoComDocument.ComDocumentClassId,
                    ComFolderId = _vm.PseudoComDocument.ComFolderId,
                    FileDescription = Uri.EscapeDataString(_vm.PseudoComDocument.Description),
                    DocumentName = Uri.EscapeDataString(_vm.PseudoComDocument.Name),
                    FullNamePath = Uri.EscapeDataString(_vm.PseudoComDocument.NamePath),
                    ObjectKind = Uri.EscapeDataString("File"),
                    CreationDateTime = Uri.EscapeDataString(creationDateTime),
                    ModificationDateTime = Uri.EscapeDataString(modificationDateTime),
                    Tags = Uri.EscapeDataString(tmp)
                };
                content.Add(new StreamContent(filestream), "file", fileName, formValues);

                // The continuation runs on a thread-pool thread, so anything that touches the
                // window is marshalled through the Dispatcher. If the send fails or the
                // continuation throws, the awaited task faults and the catch below reports the
                // error.
                await client.SendAsync(message).ContinueWith(task =>
                {
                    if (task.Result.IsSuccessStatusCode)
                    {
                        var readTask = task.Result.Content.ReadAsStringAsync();
                        // The body is read as a FileDescription and then used through dynamic, so
                        // id and parentFolderId are resolved at run time.
                        dynamic json = JsonConvert.DeserializeObject<FileDescription>(readTask.Result);

                        System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(async () =>
                        {
                            // A positive id means the server created the document; any other id is
                            // treated as an existing file with the same name in the target folder.
                            if (json.id > 0)
                            {
                                //Cleanup temp directory
                                if (Flags?.IndexOf("/SDWd", StringComparison.OrdinalIgnoreCase) > -1)
                                {
                                    // FullNamePath was percent-encoded for the form, so it is
                                    // unescaped back into a file-system path before its directory
                                    // is deleted.
                                    var path = Uri.UnescapeDataString(formValues.FullNamePath);
                                    var directory = Path.GetDirectoryName(path);
                                    FileOperationHelper.DeleteDirectory(directory);
                                }
                                if (IsDialog)
                                {
                                    // ComDocumentId is set before DialogResult, because setting
                                    // DialogResult closes a dialog window and the caller reads the
                                    // id afterwards.
                                    ComDocumentId = json.id;
                                    DialogResult = true;
                                }
                                else
                                {
                                    var mainWindow = Application.Current.MainWindow as MainWindow;
                                    // Outside dialog mode the main window adds the new document
                                    // and navigates to its parent folder, and only then does this
                                    // window close.
                                    await mainWindow.AddComDocumentAndGoto(_vm.CompanyId, json.parentFolderId, json.id);
                                    Close();
                                }
                            }
                            else
                            {
                                MessageBox.Show("File already exists in the specified folder!");
                            }
                        }));
                    }
                    else
                    {

                        var reason = task.Result.ReasonPhrase;
                        // A Bad Request whose body is exactly the company-not-live message is
                        // reported with that code; every other failure uses the HTTP reason phrase
                        // as its message.
                        if (task.Result.ReasonPhrase == "Bad Request")
                        {
                            var strResult = task.Result.Content.ReadAsStringAsync();
                            if (strResult.Result == "{\"Message\":\"SPECIFIED_COMPANY_IS_NOT_LIVE\"}")
                            {
                                throw new Exception("SPECIFIED_COMPANY_IS_NOT_LIVE");
                            }
                        }
                        throw new Exception(reason);
                    }
                });
                return;
            }
            catch (Exception ex)
            {
                // Errors from validation, file access, the request and the response all end here,
                // shown with a stop icon; the finally block then hides the wait indicator.
                var customMessage = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(customMessage, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            finally
            {
                _vm.IsWaitIndicatorVisible = false;
            }

        }
        private void HttpSendProgress(object sender, HttpProgressEventArgs e)
        {
        }

        private void ThreadSafeUpdateStatus(string status)
        {
        }

        private void ElementCancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
                
                // Changes are rolled back before DialogResult or Close, so that the closing check
                // runs against the repository after the rollback.
                _vm.CancelChanges();
                if (IsDialog)
                {
                    DialogResult = false;
                }
                else
                {
                    
                    var directory = Path.GetDirectoryName(_vm.FileNamePath);
                    // With the /FMWd switch, the file's directory is moved to lost-and-found. If
                    // that fails, only the file is moved, and a failure of both moves is ignored
                    // so the window still closes.
                    if (Flags?.IndexOf("/FMWd", StringComparison.OrdinalIgnoreCase) > -1)
                    {
                        try
                        {
                            FileOperationHelper.MoveDirectoryToLostAndFound(directory);
                        }
                        catch
                        {
                            try
                            {
                                FileOperationHelper.MoveFileToLostAndFound(_vm.FileNamePath);
                            }
                            catch
                            {
                            }
                        }
                    }

                    Close();
                }
                
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }
        /// <summary>
        /// Reacts only when the class really changes (none selected before, or a different id), so
        /// selecting the same class again keeps the entered attribute values. On a change it
        /// rebuilds the attributes for the new class, clears the document date in both the editor
        /// and the model, and rebuilds the name.
        /// </summary>
        private void LookUpEditBase_OnSelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                var comboBoxEdit = sender as ComboBoxEdit;
                var comDocumentClass = comboBoxEdit.SelectedItem as ComDocumentClass;
                if (_vm.ComDocumentClass == null || _vm.ComDocumentClass.Id != comDocumentClass.Id)
                {
                    _vm.ComDocumentClass = comDocumentClass;
                    _vm.FillAttributeDictionary();
                    pGrid.InvalidateData();
                    // The date is cleared in the editor and set to null in the model, so both
                    // agree whatever the editor's change handler did.
                    PART_DateEditDocumentDate.Clear();
                    _vm.PseudoComDocument.DocumentDate = null;
                    _vm.SetDocumentName(false);
                }
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        private void pGrid_CellValueChanged(object sender, DevExpress.Xpf.PropertyGrid.CellValueChangedEventArgs args)
        {
            try
            {
                // Any attribute edit in the grid rebuilds the document name with false, as the
                // description and class handlers do; only the date handler passes true.
                _vm.SetDocumentName(false);
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Follows ParentNode links until one is null; a node with no parent is its own root, and a
        /// null argument throws.
        /// </summary>
        public static TreeListNode RootNode(TreeListNode childNode)
        {
            TreeListNode rootNode;
            for (rootNode = childNode; rootNode.ParentNode != null; rootNode = rootNode.ParentNode)
                ;
            return rootNode;
        }
        /// <summary>
        /// Splits the list into chunks of up to 100 by integer division of each index. For example,
        /// 250 folders give three lists of 100, 100 and 50, and an empty source gives an empty
        /// list.
        /// </summary>
        public List<List<ComFolder>> SplitToSublists(List<ComFolder> source)
        {
            return source.Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / 100)
                .Select(x => x.Select(v => v.Value).ToList())
                .ToList();

        }

        private void Description_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            _vm.SetDocumentName(false);
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button sits inside a grid editor; if no owning editor is found, the click is
                // ignored.
                BaseEdit ownerEdit = BaseEdit.GetOwnerEdit(sender as DependencyObject);
                if (ownerEdit == null) return;
                var strPropertyPath = pGrid.SelectedPropertyPath;
                // The grid's selected property path is the dictionary key. A missing key yields a
                // default pair with a null Value, which throws further down and is reported by the
                // catch.
                var dictionaryEntry = _vm.DocumentAttributeDictionary.FirstOrDefault(p => p.Key == strPropertyPath);

                var selectedComDocumentAttribute = dictionaryEntry.Value as PseudoComDocumentAttribute;
                // Only multi-valued attributes can be duplicated; for any other attribute the
                // click just redraws the grid.
                if (selectedComDocumentAttribute.IsMultiValued)
                {
                    var newComDocumentAttribute = _vm.DuplicateComDocumentAttribute(selectedComDocumentAttribute);
                    _vm.PseudoComDocument.PseudoComDocumentAttributes.Add(newComDocumentAttribute);
                    // The copy is added to both the document's attribute list and the dictionary,
                    // keyed by its Gid string, so the grid shows it as a separate row.
                    _vm.DocumentAttributeDictionary.Add(newComDocumentAttribute.Gid.ToString(), newComDocumentAttribute);
                }
                pGrid.InvalidateData();
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }
        /// <summary>
        /// Removes one attribute instance from both the dictionary (by its Gid string) and the
        /// document's attribute list. Returns false, with a message, when it is the last remaining
        /// instance of an attribute its class defines. A null ComDocumentClass or entry value
        /// throws and is reported as false.
        /// </summary>
        public bool ValidateAndRemoveDictionaryEntry(KeyValuePair<string, object> dictionaryEntry)
        {
            try
            {
                var selectedComDocumentAttribute = dictionaryEntry.Value as PseudoComDocumentAttribute;
                var comDocument = _vm.PseudoComDocument;
                var comDocumentClassAttr =
                    _vm.ComDocumentClass.ComDocumentClassAttributes.FirstOrDefault(
                        q => q.ComDocumentClassId == comDocument.ComDocumentClassId && q.ComAttributeId == selectedComDocumentAttribute.ComAttributeId);
                if (comDocumentClassAttr != null)
                {
                    // Counts the instances that share this attribute id. For example, with three
                    // copies one is removed and two remain, while a single copy is refused.
                    var CountOfAttribute = comDocument.PseudoComDocumentAttributes.Where(q => q.ComAttributeId == selectedComDocumentAttribute.ComAttributeId)
                        .Select(p => p.ComAttributeId)
                        .ToList();

                    if (CountOfAttribute.Count > 1)
                    {
                        _vm.DocumentAttributeDictionary.Remove(Convert.ToString(selectedComDocumentAttribute.Gid));
                        _vm.PseudoComDocument.PseudoComDocumentAttributes.Remove(selectedComDocumentAttribute);
                    }
                    else
                    {
                        MessageBox.Show("This entry cannot be deleted!");
                        return false;
                    }
                }
                else
                {
                    // Attributes that the selected class does not define can always be removed,
                    // even the last instance.
                    _vm.DocumentAttributeDictionary.Remove(Convert.ToString(selectedComDocumentAttribute.Gid));
                    _vm.PseudoComDocument.PseudoComDocumentAttributes.Remove(selectedComDocumentAttribute);
                }
                return true;
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
                return false;
            }
        }
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BaseEdit ownerEdit = BaseEdit.GetOwnerEdit(sender as DependencyObject);
                if (ownerEdit == null) return;
                var strPropertyPath = pGrid.SelectedPropertyPath;
                var dictionaryEntry = _vm.DocumentAttributeDictionary.FirstOrDefault(p => p.Key == strPropertyPath);
                // The grid is redrawn whether or not the entry was removed.
                var flagRemove = ValidateAndRemoveDictionaryEntry(dictionaryEntry);
                pGrid.InvalidateData();
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Syncs the editor's date into the pseudo document and rebuilds the name with true.
        /// Nothing happens when the value is unchanged, so setting the same date, or null when the
        /// date is already null, does not rebuild the name. A non-null value is cast directly to
        /// DateTime.
        /// </summary>
        private void PART_DateEditDocumentDate_OnEditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                if (_vm.PseudoComDocument.DocumentDate != null)
                {
                    _vm.PseudoComDocument.DocumentDate = null;
                    _vm.SetDocumentName(true);
                    pGrid.InvalidateData();
                }
            }
            else if (_vm.PseudoComDocument.DocumentDate != (DateTime)e.NewValue)
            {
                _vm.PseudoComDocument.DocumentDate = (DateTime)e.NewValue;
                _vm.SetDocumentName(true);
                pGrid.InvalidateData();
            }
        }

        /// <summary>
        /// Unhooks both the timer and the folder tree from this window, so no later tick or tree
        /// message calls into it; the null checks make each step run only for objects that are
        /// still held.
        /// </summary>
        private void NewDocumentView_OnClosed(object sender, EventArgs e)
        {
            if (dispatcherTimer != null)
            {
                dispatcherTimer.Tick -= Reactivate;
                dispatcherTimer = null;
            }

            if (folderHierarchyView != null)
            {
                folderHierarchyView.NewMessage -= MessageReceived;
                // The tree is released after its handler is detached, so it stops raising messages
                // into this window before its resources go.
                folderHierarchyView.ReleaseResources();
                folderHierarchyView = null;
            }
        }
    }
}
