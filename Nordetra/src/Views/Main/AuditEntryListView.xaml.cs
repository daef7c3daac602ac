/*
 * Displays one company's audit entries in a DevExpress grid that pages data from an OData service
 * in server mode, optionally filtered to one folder or one document. The constructor stores the
 * company and user, then GetAuditEntries builds a fresh instant-feedback source whose requests
 * carry the current bearer token. Clicking a user or activity cell replaces the grid filter with
 * one built from that row. An unbound column shows audit timestamps in local time. Other handlers
 * refit columns, export the current view to a file, and open the explorer at the audited document
 * or folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Nordetra.Helpers;
using Nordetra.Models;

namespace Nordetra.Views.Main
{
    /// <summary>
    /// Interaction logic for AuditEntryListView.xaml
    /// </summary>
    public partial class AuditEntryListView
    {
        /// <summary>
        /// Set once by the constructor; GetAuditEntries appends it to the API base address, and the
        /// go-to handler passes it to the repository.
        /// </summary>
        private   long  _companyId;
        public long CompanyId { get { return _companyId; } }
        private Models.Master.MstUser _loggedInUser;
        public Models.Master.MstUser LoggedInUser { get { return _loggedInUser; } }
        /// <summary>
        /// Replaced by a new instance on every GetAuditEntries call, including refreshes.
        /// </summary>
        private DevExpress.Xpf.Core.ServerMode.ODataInstantFeedbackDataSource odataSource;
        public void ReleaseResources()
        {
           
            // Detaches the grid from the server-mode source; the source object itself is left in
            // the field.
            MyGridControl.ItemsSource = null;
        }
   
        public AuditEntryListView(long companyId, long? comFolderId, long? comDocumentId)
        {
            InitializeComponent();
            this._companyId = companyId;
            // Resolved from the local repository by the authenticated user name, not fetched from
            // the server.
            this._loggedInUser = Repository.RepositoryLocal.GetMstUser_ByUserName(Services.AuthenticationToken.Username);


            var my = new MyDateTimeWrapper<string>("MM/dd/yyyy");
            // Runs after InitializeComponent so that MyGridControl exists before its filter and
            // ItemsSource are set.
            GetAuditEntries(comFolderId, comDocumentId);
        }
     
        void OnBuildingRequest(object sender, Microsoft.OData.Client.BuildingRequestEventArgs e)
        {
            // Reads the token as each request is built, so every request uses the token current at
            // that moment.
            e.Headers.Add("Authorization", "Bearer " + Services.AuthenticationToken.AccessToken); ;
        }
        /// <summary>
        /// Builds the data source and applies an optional filter; when both ids are given only the
        /// folder filter is used, and when both are null the grid's existing FilterString stays
        /// unchanged.
        /// </summary>
        public void GetAuditEntries(long? comFolderId, long? comDocumentId)
        {
            odataSource = new DevExpress.Xpf.Core.ServerMode.ODataInstantFeedbackDataSource();

            // The company id is concatenated directly onto ApiBaseUri, so the base string must
            // already end where the id segment belongs.
            var container = new Default.Container(new Uri(Services.Branding.ApiBaseUri + CompanyId));
            container.BuildingRequest += OnBuildingRequest;
            odataSource.GetSource += (d, e) =>
            {
                // Id is the key the instant-feedback source uses to identify rows while it loads
                // them in the background.
                e.KeyExpressions = new[] { "Id" };
                e.Query = container.ComAuditEntries;
                e.Handled = true;



            };

            if (comFolderId != null)
            {
                // Matches the folder in any of the three folder columns; for folder 7 the filter
                // becomes "(AuditObjectFolderId = 7) or (AuditObjectFolderId2 = 7) or
                // (AuditObjectFolderId3 = 7)".
                MyGridControl.FilterString = "(AuditObjectFolderId = " + comFolderId.Value + ") or (AuditObjectFolderId2 = " + comFolderId.Value + ") or (AuditObjectFolderId3 = " + comFolderId.Value + ")";
            }
            else if (comDocumentId != null)
            {
                MyGridControl.FilterString = "(AuditObjectDocumentId = " + comDocumentId.Value + ")";
            }


            // Binding the grid to the source's Data starts loading with the filter set above.
            this.MyGridControl.ItemsSource = odataSource.Data;


        }


        private void  tableView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var view = (DevExpress.Xpf.Grid.TableView)this.MyGridControl.View;
            var info = view.CalcHitInfo(e.OriginalSource as DependencyObject);
            // Continues only for the single hit-test kind this check compares against; clicks
            // anywhere else are ignored.
            if (info.HitTest == (DevExpress.Xpf.Grid.TableViewHitTest)1)
            {
                if (this.MyGridControl.GetFocusedRow() == null)
                {
                    return;
                }
                // Field names are compared case-insensitively by lowercasing both sides.
                if (info.Column.FieldName.ToLower() == "ActorUserName".ToLower())
                {
                    // Doubling single quotes keeps the value a valid quoted literal inside the
                    // criteria string; the filter matches rows where that SID is either the actor
                    // or the audited user.
                    var sid = Convert.ToString(this.MyGridControl.GetFocusedRowCellValue("ActorSid")).Replace("'", "''");
                    MyGridControl.FilterString = "(ActorSid = '" + sid + "') or (AuditObjectUserSid = '" + sid + "')";
                    return;
                }



                if (info.Column.FieldName.ToLower() == "ComActivityTypeName".ToLower())
                {
                    // The id is read as text and quoted, so it is compared as a string literal in
                    // the filter.
                    var comActivityTypeId = Convert.ToString(this.MyGridControl.GetFocusedRowCellValue("ComActivityTypeId")).Replace("'", "''");
                    MyGridControl.FilterString = "(ComActivityTypeId = '" + comActivityTypeId + "')";
                    return;
                }


            }

        }

        /// <summary>
        /// Fits only the date, user and activity columns; the unbound date column is included by
        /// its field name.
        /// </summary>
        private void BestFit()
        {
            ((this.MyGridControl.View as DevExpress.Xpf.Grid.TableView)).BestFitColumn(this.MyGridControl.Columns["AuditDateTime2"]);
            ((this.MyGridControl.View as DevExpress.Xpf.Grid.TableView)).BestFitColumn(this.MyGridControl.Columns["ActorUserName"]);
            ((this.MyGridControl.View as DevExpress.Xpf.Grid.TableView)).BestFitColumn(this.MyGridControl.Columns["ComActivityTypeName"]);

        }
        private void biAutoFit_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            BestFit();
        }

        private void MyGridControl_OnAsyncOperationCompleted(object sender, RoutedEventArgs e)
        {
            // Runs after each asynchronous grid operation, so column widths follow whatever rows
            // have just been loaded.
            BestFit();
        
        }
        private void BarButtonExportSearchResult_OnItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                var saveDialog = new SaveFileDialog();
                saveDialog.Filter = "Data Files (*.csv)|*.csv|Execl files (*.xls)|*.xls;*.xlsx";
                saveDialog.DefaultExt = "csv";
                saveDialog.AddExtension = true;

                if (saveDialog.ShowDialog() == true)
                {
                    // Branches by the chosen extension. For "report.xlsx": it does not contain
                    // ".csv", is not exactly ".xls", but contains ".xlsx", so the XLSX branch
                    // runs. CSV output skips empty columns.
                    if (Path.GetExtension(saveDialog.FileName).Contains(".csv"))
                    {
                        var export = new DevExpress.XtraPrinting.CsvExportOptions() { SkipEmptyColumns = true };

                        this.tableView.ExportToCsv(saveDialog.FileName, export);
                    }
                    else
                        if (Path.GetExtension(saveDialog.FileName) == ".xls")
                    {
                        var export = new DevExpress.XtraPrinting.XlsExportOptionsEx();
                        this.tableView.ExportToXls(saveDialog.FileName, export);
                    }
                    else
                            if (Path.GetExtension(saveDialog.FileName).Contains(".xlsx"))
                    {
                        var export = new DevExpress.XtraPrinting.XlsxExportOptionsEx();
                        this.tableView.ExportToXlsx(saveDialog.FileName, export);
                    }
                    else
                                if (Path.GetExtension(saveDialog.FileName).Contains(".pdf"))
                    {
                        // A typed name ending in .pdf reaches this branch even though the dialog
                        // filter offers no PDF entry.
                        var export = new DevExpress.XtraPrinting.PdfExportOptions() { };
                        this.tableView.ExportToPdf(saveDialog.FileName, export);
                    }
                    else
                    {
                        // Returns before Process.Start, so nothing is opened for an unsupported
                        // extension.
                        MessageBox.Show("The given extension is not allowed to export data.");
                        return;
                    }

                    // Opens the exported file by passing its path to Process.Start.
                    Process.Start(saveDialog.FileName);
                }
            }
            catch (Exception ex)
            {
                var message = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(message, "Error");
            }
        }
        private void biRefresh_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            
            try
            {
                // Passing two nulls rebuilds the source but sets no new filter, so the current
                // FilterString still applies; any exception is discarded.
                GetAuditEntries(null, null);
            }
            catch (Exception)
            {
            }
        }
 

        private void MyGridControl_OnCustomUnboundColumnData(object sender, DevExpress.Xpf.Grid.GridColumnDataEventArgs e)
        {
            try
            {
                if (e.IsGetData)
                {
                    if (e.Column.FieldName == "AuditDateTime2")
                    {
                        // Null or empty source values leave the cell empty.
                        if (e.GetListSourceFieldValue("AuditDateTime") == null || e.GetListSourceFieldValue("AuditDateTime").ToString() == "")
                        {
                            e.Value = null;
                            return;
                        }
                        else
                        {
                            var auditDateTime = Convert.ToString(e.GetListSourceFieldValue("AuditDateTime"));
                            DateTimeOffset auditDateTimeValue;
                            // When parsing fails, the out value is the default DateTimeOffset, and
                            // that value is what gets converted below.
                            var psed = DateTimeOffset.TryParse(auditDateTime, out auditDateTimeValue);
                            e.Value = auditDateTimeValue.ToLocalTime();
                            return;

                        }
                    }
                }

            }
            catch (Exception ex)
            {
                var message = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(message, "Error");
            }
        }

        private async void ButtonFolderGoto_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var mainWindow = Window.GetWindow(this) as MainWindow;
 
                if (sender is System.Windows.Controls.Button)
                {
                    // CurrentItem is the thread-safe proxy row from the instant-feedback source;
                    // OriginalRow holds the underlying audit entry.
                    var comFolderRow = this.MyGridControl.CurrentItem as DevExpress.Data.Async.Helpers.ReadonlyThreadSafeProxyForObjectFromAnotherThread;
                    var comAudit = comFolderRow.OriginalRow as AppModel.Company.PseduoComAuditEntry;
                    // A document id takes precedence: the explorer opens at the document's folder
                    // with the document selected, and the folder id is not checked.
                    if (comAudit.AuditObjectDocumentId != null)
                    {
                        var comDocument = await   Repository.RepositoryServer.GetComDocument_ById(CompanyId, comAudit.AuditObjectDocumentId.Value);
                        mainWindow.OpenExplorer(CompanyId, comDocument.ComFolderId, comDocument.Id, null, (ObjectStatesEnum)comDocument.ObjectState);
                        return;
                    }
                    if (comAudit.AuditObjectFolderId != null)
                    {
                        // Reached only when the entry has no document id; the explorer opens at
                        // the folder with nothing selected.
                        var comFolder = await Repository.RepositoryServer.GetFolder(CompanyId, comAudit.AuditObjectFolderId.Value, "", "");
                        mainWindow.OpenExplorer(CompanyId, comFolder.Id, null, null, (ObjectStatesEnum)comFolder.ObjectState);

                    }
                   
                }

            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }
    }
}
