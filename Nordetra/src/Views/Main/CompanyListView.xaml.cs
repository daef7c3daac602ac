/*
 * Lists the companies held by CompanyListViewModel and opens MaintainCompanyView as a modal dialog
 * to create or edit one. After the dialog returns with a company id, the view model is updated and
 * the matching grid row is refreshed and focused; a new company is also passed to the main window.
 * An unbound column shows each company's numeric record state as its enum name.
 */
using Nordetra.Helpers;
using Nordetra.Models;
using Nordetra.Models.Master;
using Nordetra.Repository;
using Nordetra.Services;
using Nordetra.Views.Admin;
using DevExpress.Mvvm;
using System;
using System.Windows;

namespace Nordetra.Views.Main
{
    /// <summary>
    /// Interaction logic for CompanyListView.xaml
    /// </summary>
    public partial class CompanyListView
    {
        private readonly CompanyListViewModel _vm;

        public CompanyListView()
        {
            InitializeComponent();
            _vm = new CompanyListViewModel();
            DataContext = _vm;
            // Init is async void and is not awaited, so the constructor returns before the user
            // and companies have loaded.
            Init();
        }

        public async void Init()
        {
            try
            {
                var loggedInUser = await RepositoryServer.GetMstUser_ByUserName(Services.AuthenticationToken.Username);
                _vm.LoggedInUser = loggedInUser;
                await _vm.Init();
  
                // The detail command is assigned only after the view model finishes loading; an
                // exception before this point leaves it unset.
                _vm.ShowCompanyDetailview = new  DelegateCommand<MstCompany>(ShowCompanyDetailview);
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format("Source : {0}  ErrorMessage= {1}, ", ex.Source, ex.Message);
                MessageBox.Show(errorMessage);
            }
        }
    

    

        public  void ShowCompanyDetailview(MstCompany item)
        {
            try
            {
                // Opens the dialog for an existing company; a result other than true, or a null
                // CurrentCompanyId, changes nothing.
                var wnd = new MaintainCompanyView(item.Id) { Owner = Window.GetWindow(this) };
                if (wnd.ShowDialog() == true)
                {
                    if (wnd.CurrentCompanyId != null)
                    {
                        var companyId = wnd.CurrentCompanyId.Value;
                        _vm.UpdateCompany(companyId);

                        // FindRowByValue can return a handle that is not valid when the row is
                        // absent, so the row is refreshed and focused only after IsValidRowHandle
                        // accepts it.
                        var index = ElementCompaniesControl.FindRowByValue("Id", companyId);
                        if (ElementCompaniesControl.IsValidRowHandle(index))
                        {
                            this.ElementCompaniesControl.RefreshRow(index);
                            ElementCompaniesControl.View.FocusedRowHandle = index;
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

        private void grid_CustomUnboundColumnData(object sender, DevExpress.Xpf.Grid.GridColumnDataEventArgs e)
        {
            if (e.IsGetData)
            {
                var value = Convert.ToInt32(e.GetListSourceFieldValue("RecordState"));
                CompanyRecordStatesEnum ht = (CompanyRecordStatesEnum)value;
                // The integer is cast without a range check; a value with no enum member prints as
                // its number.
                e.Value = ht.ToString();
            }
        }

        private void biNew_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
           
            // A null id opens the dialog in create mode; after confirmation the new id is added
            // both here and to the main window's company list.
            var wnd = new MaintainCompanyView(null) { Owner = Window.GetWindow(this) };
            if (wnd.ShowDialog() == true)
            {
                var companyId = wnd.CurrentCompanyId.Value;
                this._vm.AddCompany(companyId);

                var mainWnd = Window.GetWindow(this)  as MainWindow;
                mainWnd.AddCompany(companyId);


                var index = ElementCompaniesControl.FindRowByValue("Id", companyId);
                if (ElementCompaniesControl.IsValidRowHandle(index))
                {
                    this.ElementCompaniesControl.RefreshRow(index);
                    ElementCompaniesControl.View.FocusedRowHandle = index;
                }
            }
        }
    }
}
