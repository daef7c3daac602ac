/*
 * Builds the task memo and document dialog around a view model that it creates, sets as its
 * DataContext and starts loading for the given company and task. Loading runs asynchronously, and
 * any failure during it is reported in an error message box instead of escaping. When the window
 * closes, the repository is asked whether the company still has pending changes, and if so the
 * close is cancelled.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Nordetra.Helpers;
using Nordetra.Models.Master;
using Nordetra.Repository;
using DevExpress.Xpf.Grid;
using NHotkey;
using Nordetra.Views.Main;

namespace Nordetra.Views.TaskDialogs
{
    /// <summary>
    /// Interaction logic for MaintainTaskMemosDocumentsView.xaml
    /// </summary>
    public partial class MaintainTaskMemosDocumentsView
    {
        /// <summary>
        /// The same instance serves as the binding source and supplies the company id that the
        /// closing check reads.
        /// </summary>
        private readonly MaintainTaskMemosDocumentsViewModel _vm;
        public long ComTaskId;

        public event EventHandler<MessageEventArgs> NewMessage;

        public MaintainTaskMemosDocumentsView(long companyId, long comTaskId)
        {
            InitializeComponent();
      
            _vm = new MaintainTaskMemosDocumentsViewModel();
            
            // The DataContext is assigned before Init runs so that property changes raised during
            // loading reach bindings that are already attached.
            DataContext = _vm;

            Init(companyId, comTaskId);
        }

        /// <summary>
        /// Init is async void, so the constructor continues as soon as the first await yields. This
        /// catch is the only place where a loading error is seen.
        /// </summary>
        public async void Init(long companyId, long comTaskId)
        {
            try
            {
                await _vm.Init(companyId, comTaskId);
                
            }
            catch (Exception ex)
            {
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

   

        private void TableView_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
           
        }
       

        private void AddNote_OnClick(object sender, RoutedEventArgs e)
        {
           

        }

      
        private void AddMemo_OnClick(object sender, RoutedEventArgs e)
        {
           
        }

        private void MaintainTaskMemosDocumentsView_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // CompanyId is still 0 here if the view model's Init has not yet reached its
                // assignment.
                if (RepositoryContext.HasChanges(_vm.CompanyId))
                {
                    MessageBox.Show("Kindly complete the operation before closing this window");
                    // Cancelling the close keeps the dialog open while the change check reports
                    // unsaved work.
                    e.Cancel = true;
                }
                    
                
            }
            catch (Exception ex)
            {
                // If the check itself throws, only the message is shown and the close goes ahead,
                // because Cancel stays false.
                var msg = ExceptionHelper.GetCustomMessage(ex);
                MessageBox.Show(msg, "Error");
            }
        }

    }
}
