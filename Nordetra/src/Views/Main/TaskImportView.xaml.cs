/*
 * Provides a window for bulk-importing tasks for one company from a spreadsheet. Choosing an
 * external application reloads the database qualifiers and attributes in the shared view model.
 * Choosing a qualifier enables downloading a template workbook, and the import handler reads that
 * template's fixed cell layout back. The import walks the first worksheet row by row, validates
 * each task and posts it as JSON to the company's data service. It writes each row's outcome into
 * the workbook, which is then saved over the same file and opened. Most handlers report failures
 * in a message box instead of letting them escape.
 */
namespace Nordetra.Views.Main
{
    #region Namespaces: System, Microsoft, Organisits

    using System;
    using System.CodeDom;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Collections.Generic;
    using System.Data;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Drawing;
    using DevExpress.Spreadsheet;
    using DevExpress.Xpf.Core;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using Nordetra.Models;
    using System.Net.Http;
    using System.Net.Http.Formatting;
    using System.Diagnostics;

    using Nordetra.Services;
    using Nordetra.Repository;
    using Nordetra.ViewModels;
    using DataTable = System.Data.DataTable;
    using MessageBox = System.Windows.MessageBox;

    using Breeze.Sharp;

    #endregion

    /// <summary>
    /// Interaction logic for TaskImportView.xaml
    /// </summary>
    public partial class TaskImportView : DXWindow
    {
        #region Variables

        /// <summary>
        /// Created in the constructor and set as the DataContext, so bindings and every handler
        /// below share one view model. It holds the company id, the chosen application code, the
        /// database qualifier name and the entity id. It stays null if InitializeComponent throws
        /// first.
        /// </summary>
        public readonly TaskImportViewModel _vm;

        #endregion
        #region Constructors

        /// <summary>
        /// Builds the window and view model, then starts loading without waiting for it. Init is
        /// async void, so the constructor returns before the user and lookup data arrive, and Init
        /// shows its own errors.
        /// </summary>
        public TaskImportView(long companyId)
        {
            try
            {
                this.InitializeComponent();
                _vm = new TaskImportViewModel(companyId);
                this.DataContext = _vm;
                this.Init(companyId);
            }
            catch (Exception ex)
            {
                var msg = Helpers.ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }
        /// <summary>
        /// Looks up the user record for the current AuthenticationToken user name, hands it to the
        /// view model, then awaits the view model's own loading for the company. The download
        /// button is disabled afterwards because a template needs both an application and a
        /// database qualifier, and only ComboBoxDatabaseQualifier_SelectedIndexChanged enables it.
        /// </summary>
        public async void Init(long companyId)
        {
            try
            {
                var loggedInUser =
                    await RepositoryServer.GetMstUser_ByUserName(AuthenticationToken.Username);

                _vm.LoggedInUser = loggedInUser;
                await _vm.Init(companyId);

                ElementDownloadSample.IsEnabled = false;
            }
            catch (Exception ex)
            {
                var msg = Helpers.ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
                return;
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Discards any pending view model changes when the window closes; a failure is only
        /// reported and does not cancel the close.
        /// </summary>
        private void DXWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                _vm.CancelChanges();
            }
            catch (Exception ex)
            {
                var msg = Helpers.ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }

        }

        /// <summary>
        /// Reacts to a new external application. A null selection throws when Cd is read and ends
        /// in the error box. Otherwise the qualifier name, root folders and attributes of the
        /// previous application are cleared and the download button is disabled, so no template is
        /// built from a stale qualifier until one is picked again.
        /// </summary>
        private async void ComboBoxComExternalApplications_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                var source = sender as DevExpress.Xpf.Editors.ComboBoxEdit;

                var selectedValue = source.SelectedItem as Nordetra.Models.Company.ComExternalApplication;
                _vm.ExternalApplicationCd = selectedValue.Cd;

                if (_vm.ExternalApplicationCd != null)
                {
                    _vm.DatabaseQualifierName = string.Empty;
                    _vm.ComExternalApplicationRootFolders.Clear();
                    ElementDownloadSample.IsEnabled = false;
                    _vm.ComAttributes.Clear();


                    // Qualifiers are loaded before attributes; each call is awaited, so the second
                    // starts only after the first finishes.
                    await _vm.bindgDatabaseQualifier(_vm.ExternalApplicationCd);

                    await _vm.bindComExternalApplicationAttributes(_vm.ExternalApplicationCd);
                }
            }
            catch (Exception ex)
            {
                var msg = Helpers.ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
                return;
            }
        }
        /// <summary>
        /// Builds a one-row table with fifteen columns. The application code and database qualifier
        /// fill the first two, both date columns get today's UTC date, and every other column is an
        /// empty string.
        /// </summary>
        private static DataTable GetDataTable(string externalApplication,string DatabaseQualifier)
        {
            DataTable table = new DataTable();
            table.Columns.Add("ApplicationCd", typeof(string));
            table.Columns.Add("DatabaseId", typeof(string));
            table.Columns.Add("Level1Name", typeof(string));
            table.Columns.Add("Level1Value", typeof(string));
            table.Columns.Add("Level2Name", typeof(string));
            table.Columns.Add("Level2Value", typeof(string));
            table.Columns.Add("Level3Name", typeof(string));
            table.Columns.Add("Level3Value", typeof(string));
            table.Columns.Add("DocumentClass", typeof(string));
            table.Columns.Add("TaskDescription", typeof(string));
            table.Columns.Add("StartDate", typeof(DateTime));
            table.Columns.Add("EndDate", typeof(DateTime));
            table.Columns.Add("Owner", typeof(string));
            table.Columns.Add("Supervisor", typeof(string));
            table.Columns.Add("Remarks", typeof(string));

            // The short date strings go into DateTime columns, so the table converts them back to
            // DateTime and the time of day is dropped.
            table.Rows.Add(externalApplication, DatabaseQualifier,"", "", "", "", "", "", "", "",  DateTime.UtcNow.ToShortDateString(),DateTime.UtcNow.ToShortDateString(), "", "", "");
            return table;
        }

        /// <summary>
        /// Passes the object to Marshal.ReleaseComObject and writes any exception to the console
        /// instead of rethrowing. In every case it then forces a full garbage collection and waits
        /// for finalizers, so callers go on without their own try block.
        /// </summary>
        private void releaseObject(object obj)
        {
            try
            {
                Marshal.ReleaseComObject(obj);
                obj = null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in releasing object :" + ex);
                obj = null;
            }
            finally
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Builds the import template for the chosen application and database.
        /// ElementTaskImport_OnClick reads back the cells written here: B2 holds the application
        /// code, B3 the database qualifier and D2 the reminder days. Row 5 holds the headers, with
        /// A–D for the application's key fields, E TaskClass through L DueDate, and M Remarks.
        /// Moving any of them breaks the import.
        /// </summary>
        private void ElementDownloadSample_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Data Files (*.xlsx)|*.xls";
            sfd.DefaultExt = "xlsx";
            sfd.AddExtension = true;

            if (sfd.ShowDialog() == true)
            {
                Workbook workbook = new Workbook();
                WorksheetCollection worksheets = workbook.Worksheets;
                Worksheet worksheet = worksheets[0];
                workbook.Worksheets.ActiveWorksheet = worksheet;
                // Row 1 warns against reordering columns because the import locates every field by
                // position, except TaskClass, which it finds by its header.
                worksheet.Range["A1:A1"].Value = "Warning:- Reordering of column is not allowed.";
                worksheet.Range["A1:A1"].Font.Color = System.Drawing.Color.Red;
                worksheet.Range["A1:A1"].Font.Bold = true;
                worksheet.Range["A2:A2"].Value = "Application:";
                worksheet.Range["A2:B2"].Font.Bold = true;
                worksheet.Range["B2:B2"].Value = _vm.ExternalApplicationCd;
                worksheet.Range["A2:B2"].Font.Color = System.Drawing.Color.Black;
                worksheet.Range["A3:A3"].Value = "Database:";
                worksheet.Range["A3:B3"].Font.Bold = true;
                worksheet.Range["B3:B3"].Value = _vm.DatabaseQualifierName;
                worksheet.Range["A3:B3"].Font.Color = System.Drawing.Color.Black;
                worksheet.Range["C2:C2"].Value = "Task Reminder:";
                //Task reminder Label properties
                worksheet.Range["C2:E2"].Font.Bold = true;
                // D2 starts at 2 reminder days, the same fallback the import uses when D2 does not
                // parse as a whole number.
                worksheet.Range["D2:D2"].Value = 2;
                worksheet.Range["D2:D2"].NumberFormat = "@";
                worksheet.Range["C2:E2"].Font.Color = System.Drawing.Color.Red;
                worksheet.Range["C2:E2"].FillColor = System.Drawing.Color.YellowGreen;
                worksheet.Range["E2:E2"].Value = "Days before Due Date";

                // Header row 5 is highlighted; the import expects one task per row from row 6
                // onward.
                worksheet.Range["A5:L5"].FillColor = System.Drawing.Color.YellowGreen;
                // A5 to D5 name the key fields of the chosen application, and A5 is red because
                // the import requires a client id in column A. For any code other than WB, BA or
                // IN these four headers stay empty.
                if (_vm.ExternalApplicationCd == "WB")
                {
                    worksheet.Range["A5:A5"].Value = "WB-ClientCode";
                    worksheet.Range["A5:A5"].Font.Color = System.Drawing.Color.Red;
                    worksheet.Range["A5:A5"].Font.Bold = true;
                    worksheet.Range["B5:B5"].Value = "WB-PolicyClass";
                    worksheet.Range["B5:B5"].Font.Color = System.Drawing.Color.Black;
                    worksheet.Range["B5:B5"].Font.Bold = true;
                    worksheet.Range["C5:C5"].Value = "WB-PolicyClassDescription";
                    worksheet.Range["C5:C5"].Font.Color = System.Drawing.Color.Black;
                    worksheet.Range["C5:C5"].Font.Bold = true;
                    worksheet.Range["D5:D5"].Value = "WB-PolicyNumber";
                    worksheet.Range["D5:D5"].Font.Color = System.Drawing.Color.Black;
                    worksheet.Range["D5:D5"].Font.Bold = true;
                }
                else if (_vm.ExternalApplicationCd == "BA")
                {
                    worksheet.Range["A5:A5"].Font.Color = System.Drawing.Color.Red;
                    worksheet.Range["A5:A5"].Font.Bold = true;
                    worksheet.Range["A5:A5"].Value = "BA-ClientNo_IDX";
                    worksheet.Range["B5:B5"].Font.Color = System.Drawing.Color.Black;
                    worksheet.Range["B5:B5"].Value = "BA-PolicyClass";
                    worksheet.Range["B5:B5"].Font.Bold = true;
                    worksheet.Range["C5:C5"].Value = "BA-PolicyClassCode";
                    worksheet.Range["C5:C5"].Font.Color = System.Drawing.Color.Black;
                    worksheet.Range["C5:C5"].Font.Bold = true;
                    worksheet.Range["D5:D5"].Font.Color = System.Drawing.Color.Black;
                    worksheet.Range["D5:D5"].Value = "BA-MemoNumber";
                    worksheet.Range["D5:D5"].Font.Bold = true;

                }
                else if (_vm.ExternalApplicationCd == "IN")
                {
                    worksheet.Range["A5:A5"].Font.Color = System.Drawing.Color.Red;
                    worksheet.Range["A5:A5"].Font.Bold = true;
                    worksheet.Range["A5:A5"].Value = "IN-ClientId";
                    worksheet.Range["B5:B5"].Font.Color = System.Drawing.Color.Black;
                    worksheet.Range["B5:B5"].Value = "IN-PolicyClassOfRiskId";
                    worksheet.Range["B5:B5"].Font.Bold = true;
                    worksheet.Range["C5:C5"].Value = "IN-PolicyClassOfRiskName";
                    worksheet.Range["C5:C5"].Font.Color = System.Drawing.Color.Black;
                    worksheet.Range["C5:C5"].Font.Bold = true;
                    worksheet.Range["D5:D5"].Font.Color = System.Drawing.Color.Black;
                    worksheet.Range["D5:D5"].Value = "IN-PolicyNumber";
                    worksheet.Range["D5:D5"].Font.Bold = true;

                }

                // Row 4 labels defaults above TaskClass, TaskKind and TaskPriority; the import
                // itself sends whatever these cells hold.
                worksheet.Range["E4:E4"].Font.Bold = true;
                worksheet.Range["E4:E4"].Value = "Default: Task";
                worksheet.Range["E4:E4"].Font.Color = System.Drawing.Color.Green;
                worksheet.Range["E5:L5"].Font.Bold = true;
                worksheet.Range["E5:E5"].Value = "TaskClass";

                worksheet.Range["F5:F5"].Value = "TaskDescription";
                // In row 5, red marks the fields without which the import rejects a row: the
                // client id, TaskDescription, StartDate and DueDate.
                worksheet.Range["F5:F5"].Font.Color = System.Drawing.Color.Red;
                worksheet.Range["G4:G4"].Font.Bold = true;
                worksheet.Range["G4:G4"].Value = "Default: Public";
                worksheet.Range["G4:G4"].Font.Color = System.Drawing.Color.Green;
                worksheet.Range["G5:G5"].Value = "TaskKind (Public/Private)";
                worksheet.Range["H4:H4"].Font.Bold = true;
                worksheet.Range["H4:H4"].Value = "Default: Normal";
                worksheet.Range["H4:H4"].Font.Color = System.Drawing.Color.Green;
                worksheet.Range["H5:H5"].Value = "TaskPriority (High/Normal)";
                worksheet.Range["I5:I5"].Value = "TaskOwner";
                worksheet.Range["J5:J5"].Value = "TaskSupervisor";

                worksheet.Range["K5:K5"].Value = "StartDate";
                worksheet.Range["K5:K5"].Font.Color = System.Drawing.Color.Red;

                worksheet.Range["L5:L5"].Value = "DueDate";
                worksheet.Range["L5:L5"].Font.Color = System.Drawing.Color.Red;

                worksheet.Range["M5:M5"].Font.Bold = true;
                worksheet.Range["M5:M5"].Value = "Remarks";

                // Columns K and L get a day-month-year date format and A to J the text format "@",
                // so codes typed into A to J stay text.
                worksheet.Range["K:L"].NumberFormat = "dd-mm-yyyy";
                worksheet.Range["A:J"].NumberFormat = "@";

                try
                {
                    // Saves to the chosen path, then opens the file with its default program so
                    // the user can fill it in. A save or launch failure is reported instead of
                    // escaping the handler.
                    workbook.SaveDocument(sfd.FileName);
                    releaseObject(workbook);
                    System.Diagnostics.Process.Start(sfd.FileName);
                }
                catch (Exception ex)
                {
                    var msg = Helpers.ExceptionHelper.GetCustomMessage(ex);
                    MessageBox.Show(msg, "Error");
                }
            }
        }
        /// <summary>
        /// Writes the table as comma-separated lines to aDestPath joined with aTitle by a
        /// backslash, then opens the file with its default program. A missing destination directory
        /// throws DirectoryNotFoundException before anything is written.
        /// </summary>
        public void CreateCSV(DataTable dt, string aDestPath, string aTitle)
        {
            string delimiter = ",";

            // Create the CSV file to write to:
            string saveAsFile = aDestPath + "\\" + aTitle;

            if (!Directory.Exists(Path.GetDirectoryName(saveAsFile)))
                throw new DirectoryNotFoundException(
                   "Destination folder not found: " + saveAsFile);

            // First, write the names of the columns:
            DataColumn[] columns = dt.Columns.Cast<DataColumn>().ToArray();

            // The header line is a one-element sequence so it can be combined with the data lines
            // below.
            IEnumerable<string> firstRow =
               new[] { String.Join(delimiter,
                  columns.Select(c => c.ColumnName))};

            // Write all the rows in data table
            IEnumerable<string> dataRows =
               from row in dt.Rows.Cast<DataRow>()
               select String.Join(delimiter,
                  from column in columns
                  select row[column]);

            // Union yields distinct lines, so a data line identical to an earlier one or to the
            // header is written only once. Otherwise the header comes first, then the rows in
            // table order.
            File.WriteAllLines(saveAsFile, firstRow.Union(dataRows));

            System.Diagnostics.Process.Start(aDestPath + "\\" + aTitle);
            return;
        }

        /// <summary>
        /// Stores the chosen database qualifier and enables the download button only for a
        /// non-empty name. The name is cleared first, so if there is no selection and ToString
        /// throws, the view model keeps null, the error box appears and the button keeps its
        /// previous state.
        /// </summary>
        private void ComboBoxDatabaseQualifier_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                _vm.DatabaseQualifierName = null;
                var source = sender as DevExpress.Xpf.Editors.ComboBoxEdit;
                _vm.DatabaseQualifierName = source.SelectedItem.ToString();

                if (!string.IsNullOrEmpty(_vm.DatabaseQualifierName))
                {
                    ElementDownloadSample.IsEnabled = true;
                }
                else
                {
                    ElementDownloadSample.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                var msg = Helpers.ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
                return;
            }
        }

        /// <summary>
        /// Records the Id of the chosen attribute. It is reset to 0 first, so a missing or
        /// non-attribute selection leaves 0 after the error is shown.
        /// </summary>
        private void ComboBoxEntities_OnSelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                _vm.ComExternalEntitieId = 0;
                var source = sender as DevExpress.Xpf.Editors.ComboBoxEdit;

                var item = source.SelectedItem as Nordetra.Models.Company.ComAttribute;

                _vm.ComExternalEntitieId = item.Id;
            }
            catch (Exception ex)
            {
                var msg = Helpers.ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        /// <summary>
        /// Imports tasks from a workbook laid out like the downloaded template and writes each
        /// row's outcome back into it. After a file is chosen and loaded, the header cells are
        /// checked, then each data row is validated and posted to the server one at a time. The
        /// workbook is then saved over the same file and opened. A file that fails to load or
        /// carries an unknown application code ends the handler without changing the file.
        /// </summary>
        private async void ElementTaskImport_OnClick(object sender, RoutedEventArgs e)
        {
            string fileNamePath = string.Empty;
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.Filter = "Execl files (*.xls)|*.xls;*.xlsx";
            dlg.DefaultExt = "xlsx";
            dlg.AddExtension = true;

            if (dlg.ShowDialog() == true)
            {

                //Open the selected file on DevExpress.Spreadsheet object
                Workbook workbook = new Workbook();
                try
                {
                    workbook.LoadDocument(dlg.FileName);
                }
                catch (Exception ex)
                {
                    var msg = Helpers.ExceptionHelper.GetCustomMessage(ex);
                    MessageBox.Show(msg, "Error");
                    return;
                }
                WorksheetCollection worksheets = workbook.Worksheets;


                //select the first worksheet on workbook. therefore index of worksheet =0
                Worksheet worksheet = worksheets[0];
                workbook.Worksheets.ActiveWorksheet = worksheet;

                //get applicationid
                string applicationId = worksheet.Range["B2:B2"].Value.TextValue;

                // The reminder day count comes from D2. When its text value is empty but the cell
                // shows something, such as the template's number 2, the displayed text "2" is
                // parsed instead.
                string remindMeBeforeDays = worksheet.Range[$"D2: D2"].Value.TextValue;
                string remindMeBeforeDaysDisplayText = worksheet.Cells[$"D2"].DisplayText;

                if (string.IsNullOrEmpty(remindMeBeforeDays) && (!string.IsNullOrEmpty(remindMeBeforeDaysDisplayText)))
                {
                    remindMeBeforeDays = Convert.ToString(remindMeBeforeDaysDisplayText);
                }

                // TryParse sets reminderDays to 0 on failure, so it is set back to 2; a blank D2
                // or text such as "two" therefore gives 2 days.
                int reminderDays = 2;
                bool isNumeric = int.TryParse(remindMeBeforeDays, out reminderDays);

                if (!isNumeric)
                {
                    reminderDays = 2;
                }

                // B2 must hold one of the three codes the template knows; otherwise nothing is
                // imported and the file is not saved.
                if (applicationId != "WB" && applicationId != "BA" && applicationId != "IN")
                {
                    MessageBox.Show("Invalid file to process import of tasks!");
                    return;
                }

                //get DatabaseId

                string databaseId = worksheet.Range["B3:B3"].Value.TextValue;

                //get Level1Name
                string level1Name = worksheet.Range["A5:A5"].Value.TextValue;

                //find Task Column Id
                int taskColumnId = 0;
                // Captured once, before any messages are written, so every row's message goes into
                // the column that was last used when the file was loaded. With the template layout
                // this is M, the Remarks column.
                int totalColumns = worksheet.Columns.LastUsedIndex;

                // Row index 4 is sheet row 5, the header row. If several headers read TaskClass
                // the last one wins. If none does, taskColumnId stays 0, the key-field scan below
                // reads nothing, and the task fields are read from column A onward.
                for (int column = 0; column <= worksheet.Columns.LastUsedIndex; column++)
                {
                    string taskClassColumnId = worksheet.Cells[4, column].Value.TextValue;

                    if (taskClassColumnId == "TaskClass")
                    {
                        taskColumnId = column;
                    }
                }

                // Data starts at index 5, sheet row 6, and runs to the last used row. A validation
                // failure writes a message and moves to the next row, and any exception is caught
                // per row, so one bad row does not stop the rest.
                for (int row = 5; row <= worksheet.Rows.LastUsedIndex; row++)
                {
                    string level2Name = "";
                    string level2Value = null;

                    try
                    {

                        int col = 0;

                        // Column A holds the client id. As with D2, the displayed text is used
                        // when the text value is empty, so a number typed into A still counts.
                        string level1Value = worksheet.Cells[row, col].Value.TextValue;
                        string displaytext = worksheet.Cells[row, col].DisplayText;

                        if (string.IsNullOrEmpty(level1Value) && (!string.IsNullOrEmpty(displaytext)))
                        {
                            level1Value = Convert.ToString(displaytext);
                        }
                        col++;


                        if (string.IsNullOrEmpty(level1Value))
                        {
                            worksheet.Cells[row, totalColumns].SetValueFromText("ClientId is required!");
                            continue;
                        }

                        // Scans the key-field columns between A and TaskClass (B, C and D in the
                        // template) and stops at the second non-null value. level2Name and
                        // level2Value take the header and value of the last non-null cell found.
                        // One filled cell gives one pair, none leaves an empty name and a null
                        // value, and two or more end in "Conflict of values!". For example, with
                        // only C filled, level2Name becomes the C5 header.
                        int valuecount = 0;
                        for (int column = 1; column < taskColumnId && valuecount < 2; column++)
                        {

                            string columnName = worksheet.Cells[4, column].Value.TextValue;

                            var columnValue = worksheet.Cells[row, column].Value.TextValue;


                            if (columnValue != null)
                            {
                                level2Name = columnName;
                                level2Value = worksheet.Cells[row, column].Value.TextValue;
                                valuecount++;


                            }
                        }

                        col = taskColumnId;

                        if (valuecount < 2)
                        {


                            // From TaskClass on, fields are read by position, each col++ moving
                            // one column right: TaskClass, TaskDescription, TaskKind,
                            // TaskPriority, TaskOwner, TaskSupervisor, StartDate, DueDate.
                            // Reordering these columns shifts every value.
                            string taskClass = worksheet.Cells[row, col++].Value.TextValue;
                            string taskDescription = worksheet.Cells[row, col++].Value.TextValue;
                            if (string.IsNullOrWhiteSpace(taskDescription))
                            {
                                worksheet.Cells[row, totalColumns].SetValueFromText("Task Description is required!");
                                continue;
                            }

                            string strTaskKind = Convert.ToString(worksheet.Cells[row, col++].Value.TextValue);

                            string strTaskPriority = Convert.ToString(worksheet.Cells[row, col++].Value.TextValue);
                            string strTaskOwner = worksheet.Cells[row, col++].Value.TextValue;
                            string strTaskSupervisor = worksheet.Cells[row, col++].Value.TextValue;


                            // DateTime.MinValue counts as a missing start date. A date keeps only
                            // its date part and is marked UTC, so it becomes a DateTimeOffset at
                            // midnight with zero offset; the due date below is handled the same
                            // way.
                            DateTime startDate = worksheet.Cells[row, col++].Value.DateTimeValue;
                            DateTimeOffset startDateOffset;
                            if (startDate != System.DateTime.MinValue)
                            {
                                startDateOffset = DateTime.SpecifyKind(startDate.Date, DateTimeKind.Utc);
                            }
                            else
                            {
                                worksheet.Cells[row, totalColumns].SetValueFromText("Task StartDate is required!");
                                continue;
                            }

                            DateTime dueDate = worksheet.Cells[row, col++].Value.DateTimeValue;
                            DateTimeOffset dueDateOffset;
                            if (dueDate != System.DateTime.MinValue)
                            {
                                dueDateOffset = DateTime.SpecifyKind(dueDate.Date, DateTimeKind.Utc);
                            }
                            else
                            {
                                worksheet.Cells[row, totalColumns].SetValueFromText("Task DueDate is required!");
                                continue;
                            }

                            // A priority without an owner is rejected; the owner is optional when
                            // no priority is given.
                            if (!string.IsNullOrEmpty(strTaskPriority) && string.IsNullOrEmpty(strTaskOwner))
                            {
                                worksheet.Cells[row, totalColumns].SetValueFromText("Task owner is required!");
                                continue;
                            }

                            // The company's entity manager is fetched for each row. Its data
                            // service HttpClient sends the POST, and CreateTask is resolved
                            // against that client's base address.
                            var em = App.EntityManagerProvider.GetCompany(_vm.CompanyId);

                            // The property names of this anonymous object become the JSON field
                            // names sent to the server, so renaming one changes the request body.
                            var data = new
                            {
                                ApplicationCd = applicationId,
                                DatabaseId = databaseId,
                                ReminderDays = reminderDays,
                                TaskClass = taskClass,
                                TaskDescription = taskDescription,
                                Level1Value = level1Value,
                                Level2Name = level2Name,
                                Level2Value = level2Value,
                                TaskStartDate = startDateOffset,
                                TaskDueDate = dueDateOffset,
                                TaskKind = strTaskKind,
                                TaskPriority = strTaskPriority,
                                TaskOwner = strTaskOwner,
                                TaskSupervisor = strTaskSupervisor
                            };

                            var json = JsonConvert.SerializeObject(data);
                            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                            HttpResponseMessage resultpost = await em.DataService.HttpClient.PostAsync("CreateTask", content);

                            // A failed post writes the response's reason phrase into the column
                            // after DueDate (M in the template). A success writes an empty string
                            // there, clearing any earlier message.
                            if (!resultpost.IsSuccessStatusCode)
                            {
                                if (resultpost.ReasonPhrase == "Bad Request")
                                {
                                    if (resultpost.Content != null)
                                    {
                                        var view = resultpost.Content.ReadAsStringAsync();
                                        // Only a Bad Request whose body is exactly this JSON
                                        // message becomes an exception. The per-row catch writes
                                        // its message into the error column, and the loop
                                        // continues with the next row.
                                        if (view.Result == "{\"Message\":\"SPECIFIED_COMPANY_IS_NOT_LIVE\"}")
                                        {
                                            throw new Exception("SPECIFIED_COMPANY_IS_NOT_LIVE");
                                        }
                                    }
                                }

                                worksheet.Cells[row, col++].SetValueFromText(resultpost.ReasonPhrase);
                            }
                            else
                            {

                              worksheet.Cells[row, col++].SetValueFromText("");
                            }


                        }
                        else
                        {
                            worksheet.Cells[row, totalColumns].SetValueFromText("Conflict of values!");
                        }
                    }

                    catch (Exception ex)
                    {
                        // Any exception in a row, whether from a cell read or the HTTP call, is
                        // written into that row's error column instead of stopping the import.
                        worksheet.Cells[row, totalColumns].SetValueFromText(ex.Message);
                        continue;
                    }

                    level2Value = null;
                }

                try
                {
                    // The results are saved over the imported file and the file is opened, so the
                    // user sees each row's message next to its data.
                    workbook.SaveDocument(dlg.FileName);
                    releaseObject(workbook);

                    System.Diagnostics.Process.Start(dlg.FileName);
                }
                catch (Exception ex)
                {
                    var msg = Helpers.ExceptionHelper.GetCustomMessage(ex);
                    MessageBox.Show(msg, "Error");
                }
            }
        }
    }
    #endregion
}
