/*
 * Code-behind for a DevExpress window that creates or edits a group and controls which companies
 * can access it. It passes the company id and group name to a view model, which loads the data and
 * holds the group entity, the mode of operation and the wait-indicator state. Button handlers
 * disable the window, show the wait indicator, await a view-model operation and restore the window
 * in a finally block. On the companies tab, each company's assigned state is read from that
 * company's local entity cache. Toggling that state saves it through the repository and reloads
 * the list of accessible companies.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using Nordetra.Helpers;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Repository;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Nordetra.Views.Admin
{
    public partial class MaintainGroupView
    {
        #region Private Field

        /// <summary>
        /// Created in the constructor after InitializeComponent, so any event raised while the XAML
        /// loads sees it as null.
        /// </summary>
        private readonly MaintainGroupViewModel _vm;
        
        #endregion

        #region Constructor

        public MaintainGroupView(long currentCompanyId, string groupName)
        {
            try
            {
                InitializeComponent();
                _vm = new MaintainGroupViewModel();
                // Lets the view model close the window, and that close still passes through the
                // OnClosing mode check.
                _vm.OnRequestClose += (s, e) => Close();
                DataContext = _vm;
                // Init is async void and is not awaited, so the constructor may carry on before
                // the view model has finished loading.
                Init(currentCompanyId, groupName);
                Loaded += Form_Loaded;
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }
        #endregion
        
        #region Window Loaded
        /// <summary>
        /// Hides the title-bar close button by turning off hit testing and making it fully
        /// transparent, rather than removing it from the layout.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Hide close button in the border
            var layoutButton = (System.Windows.Controls.Button)LayoutHelper.FindElementByName(this, DXWindow.ButtonParts.PART_CloseButton.ToString());
            layoutButton.IsHitTestVisible = false;
            layoutButton.Opacity = 0;
        }
        #endregion
        #region Init
        /// <summary>
        /// Catches its own exceptions because callers cannot await an async void method, so a fault
        /// would otherwise go unreported.
        /// </summary>
        public async void Init(long currentCompanyId, string groupName)
        {
            try
            {
                await _vm.Init(currentCompanyId, groupName);
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }
        #endregion

        # region Tab "Primary"
        private async void ElementInsertButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Disables the whole window while the operation runs; the finally block enables it
                // again on every path, including the early validation returns.
                IsEnabled = false;
                _vm.WaitIndicatorText = "Creating Group...";
                _vm.IsWaitIndicatorVisible = true;

                // Breeze entity validation runs first, and any failure stops the insert before the
                // name check, e.g. errors "A" and "B" are shown as "A\nB\n".
                List<Breeze.Sharp.ValidationError> errors = _vm.MstGroup.EntityAspect.Validate().ToList();
                string errorDescription = "";

                if (errors.Count > 0)
                {
                    for (var i = 0; i < errors.Count; i++) errorDescription = errorDescription + errors[i].Message + "\n";
                    MessageBox.Show(this, errorDescription, "Validation Errors");
                    return;
                }

                // Only reached when entity validation passed, so a blank or whitespace-only name
                // is reported on its own.
                if (string.IsNullOrWhiteSpace(_vm.MstGroup.Name))
                {
                    errorDescription = errorDescription + "Group name is required.\n";
                }

                if (!string.IsNullOrWhiteSpace(errorDescription))
                {
                    MessageBox.Show(this, errorDescription, "Validation Errors");
                    IsEnabled = true;
                    return;
                }

                var result = await _vm.AddGroup();
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
            finally
            {
                IsEnabled = true;
                _vm.IsWaitIndicatorVisible = false;
            }
        }

        private void ElementCloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        private async void ElementSaveButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                IsEnabled = false;
                _vm.WaitIndicatorText = "Saving...";
                _vm.IsWaitIndicatorVisible = true;
                // The wait indicator stays up for the whole awaited save and is hidden in finally,
                // even if the save throws.
                await _vm.SaveChanges();
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
            finally
            {
                IsEnabled = true;
                _vm.IsWaitIndicatorVisible = false;
            }
        }

        private async void ElementCancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Asks the view model to revert pending edits.
            await _vm.CancelChanges();
        }

        private void MaintainGroupView_OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                // Closing is cancelled unless the mode is "View" or "EmptyView", so the user
                // cannot close while an add or edit is still open.
                if (!(_vm.PrimaryModeOfOperation == "View" || _vm.PrimaryModeOfOperation == "EmptyView"))
                {
                    MessageBox.Show("Kindly complete the operation before closing this window");
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }
        #endregion

        #region Tab "Companies"
        private void MyTabs_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {
            try
            {
                // Guards both a null view model during XAML loading and a group that has not
                // loaded yet.
                if (_vm?.MstGroup == null) return;
                if (e.NewSelectedItem == ElementCompaniesTab)
                {
                    // Forces the unbound assigned-state column to be recomputed each time the
                    // companies tab is shown.
                    ElementCompaniesGrid.RefreshData();
                }
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

        private void ElementCompaniesGrid_OnCustomUnboundColumnData(object sender, DevExpress.Xpf.Grid.GridColumnDataEventArgs e)
        {
            try
            {
                // Only fills values on read; values written back through this column are not
                // handled here.
                if (e.IsGetData)
                {
                    if (e.Column.FieldName == "IsCompanyAssignedState")
                    {
                        // Each row's company Id selects that company's own entity manager, so the
                        // lookup is made per company.
                        var id = Convert.ToInt32(e.GetListSourceFieldValue("Id"));
                        var em = App.EntityManagerProvider.GetCompany(id);
                        var query = new Breeze.Sharp.EntityQuery<ComGroup>().Where(x => x.Name == _vm.MstGroup.Name);
                        // Runs against the local cache only, with no server call, and matches the
                        // group by name rather than by id.
                        var lst = em.ExecuteQueryLocally(query).ToList();
                        var comGroup = lst.FirstOrDefault();
                        if (comGroup == null)
                        {
                           // With no matching group cached, the cell value is left unset.
                           return;
                        }

                        // A RecordState of 1 shows as checked, and any other value, e.g. 0, shows
                        // as unchecked.
                        e.Value = comGroup.RecordState == 1;
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }

        }

        private async void ElementCompaniesGrid_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            // Clearing the selection raises this with a null item, which is ignored.
            if (e.NewItem == null) return;
            try
            {
                long companyId = ((MstCompany)e.NewItem).Id;
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
            finally
            {
                IsEnabled = true;
                _vm.IsWaitIndicatorVisible = false;
            }


        }

        private async void ElementCompaniesView_OnCellValueChanging(object sender, DevExpress.Xpf.Grid.CellValueChangedEventArgs e)
        {
            try
            {
                IsEnabled = false;
                _vm.WaitIndicatorText = "Saving...";
                _vm.IsWaitIndicatorVisible = true;
                var mstCompany = ElementCompaniesGrid.CurrentItem as MstCompany;
                // Returning here still runs the finally block, so the window is enabled again.
                if (mstCompany == null) return;

                var comGroup = RepositoryServer.GetComGroup_ByGroupName(mstCompany.Id, _vm.MstGroup.Name);
                // The new checkbox value is stored as 1 for true and 0 for false, matching the
                // test in the unbound column.
                comGroup.RecordState = Convert.ToBoolean(e.Value) ? 1 : 0;
                // Saves through the repository context keyed by the company id, so only that
                // company's changes are committed.
                var result = await RepositoryContext.SaveChanges(mstCompany.Id);

                // Reloads the accessible companies from the server and replaces the collection,
                // then refreshes the grid so the unbound column reads the saved state again.
                var results = await RepositoryServer.GetMstCompanies_AccessibleByGroupName(_vm.MstGroup.Name);
                _vm.MstCompaniesAccessible = new System.Collections.ObjectModel.ObservableCollection<MstCompany>(results);
                ElementCompaniesGrid.RefreshData();
            }
            catch (Exception ex)
            {
                string msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
            finally
            {
                IsEnabled = true;
                _vm.IsWaitIndicatorVisible = false;

            }


        }
        #endregion Tab "Companies"

        private void MaintainGroupView_OnClosed(object sender, System.EventArgs e)
        {
            // Unsubscribes the Loaded handler that the constructor attached.
            Loaded -= Form_Loaded;
        }
    }
}
