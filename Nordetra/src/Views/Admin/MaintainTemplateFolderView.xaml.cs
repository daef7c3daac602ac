/*
 * Code-behind for a dialog that adds or edits one template folder. It builds the view model, binds
 * it as DataContext, loads it at once and closes when the view model asks. OK validates the folder
 * entity, shows all messages in one box and keeps the dialog open on any error; Cancel undoes the
 * folder's changes before closing with a false result.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Breeze.Sharp;
using Nordetra.ViewModels;

namespace Nordetra.Views.Admin
{
   /// <summary>
   /// Interaction logic for MaintainTemplateFolderView.xaml
   /// </summary>
   public partial class MaintainTemplateFolderView
   {
      public readonly MaintainTemplateFolderViewModel _vm;

      /// <summary>
      /// A null comTemplateFolderId means a new folder is created. Init runs inside the
      /// constructor, so ComTemplateFolder is already set before either button can be clicked.
      /// </summary>
      public MaintainTemplateFolderView(long companyId, long comFolderCategoryId, long? parentFolderId, long? comTemplateFolderId)
      {
         InitializeComponent();
         _vm = new MaintainTemplateFolderViewModel(companyId, comFolderCategoryId, parentFolderId, comTemplateFolderId);
         _vm.OnRequestClose += (s, e) => this.Close();
         this.DataContext = _vm;
         Init();
         this.Loaded += Form_Loaded;
      }

      /// <summary>
      /// Hides the window's minimize button after load, once the template parts exist, by making it
      /// invisible and ignoring clicks.
      /// </summary>
      private void Form_Loaded(object sender, RoutedEventArgs e)
      {
         Button btn = (Button)DevExpress.Xpf.Core.Native.LayoutHelper.FindElementByName(this, ButtonParts.PART_Minimize.ToString());
         btn.IsHitTestVisible = false;
         btn.Opacity = 0;
      }

      public void Init()
      {
         _vm.Init();
      }

      private void ButtonOk_OnClick(object sender, RoutedEventArgs e)
      {
         // Validate returns every failed rule; the messages are joined one per line so the user
         // sees all of them together.
         var results = _vm.ComTemplateFolder.EntityAspect.Validate().ToList();
         if (results.Count > 0)
         {
            var msg = "";
            for (int i = 0; i < results.Count; i++)
            {
               msg += results[i].Message + "\n";
            }

            MessageBox.Show(this, msg, "Validation Errors");
            return;
         }

         // Setting DialogResult to true closes a window that was opened with ShowDialog and
         // reports acceptance to the caller.
         _vm.SaveChanges();
         this.DialogResult = true;
      }

      private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
      {
         // Detaching removes a new folder from the entity manager, so it is not sent by a later
         // save; an existing folder has its edits rejected instead.
         if (_vm.ComTemplateFolder.EntityAspect.EntityState == EntityState.Added)
            _vm.ComTemplateFolder.EntityAspect.EntityState = EntityState.Detached;
         else
            _vm.ComTemplateFolder.EntityAspect.RejectChanges();
         // Closes the dialog and reports cancellation, after the folder's changes have been undone
         // above.
         this.DialogResult = false;
      }
   }
}
