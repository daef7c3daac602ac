/*
 * Backs the template folder dialog. The constructor only stores the company, category, parent and
 * folder ids. Init, which must run before ComTemplateFolder is read, loads the folder icons from
 * the local store. It then either creates a new folder under the given category and parent or
 * fetches the existing folder by id. Setting ComTemplateFolder also raises Title, so the caption
 * follows the entity.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Nordetra.Models.Company;
using Nordetra.Repository;
using Nordetra.Extensions;

namespace Nordetra.Views.Admin
{
   public class MaintainTemplateFolderViewModel : INotifyPropertyChanged
   {
      private long _companyId;
      private long? _comFolderCategoryId;
      private long? _parentFolderId;
      private long? _comTemplateFolderId;

      private ComTemplateFolder _comTemplateFolder;
      public ComTemplateFolder ComTemplateFolder
      {
         set { _comTemplateFolder = value; RaisePropertyChanged("ComTemplateFolder"); RaisePropertyChanged("Title"); }
         get { return _comTemplateFolder; }
      }

      private ObservableCollection<ComIcon> _comIcons = new ObservableCollection<ComIcon>();
      public ObservableCollection<ComIcon> ComIcons
      {
         set { _comIcons = value; RaisePropertyChanged("ComIcons"); }
         get { return _comIcons; }
      }

      public event EventHandler OnRequestClose;

      /// <summary>
      /// Any Id below 1, such as 0 or a negative value, gives the add caption; a positive Id gives
      /// the edit caption.
      /// </summary>
      public string Title
      {
         get
         {
            if (ComTemplateFolder == null)
               return "";
            if (ComTemplateFolder.Id < 1)
            {
               return "Add Folder";
            }
            else
               return "Edit Folder";
         }
      }

      /// <summary>
      /// comFolderCategoryId must be non-null whenever comTemplateFolderId is null, because Init
      /// then reads its Value, and a null value throws InvalidOperationException.
      /// </summary>
      public MaintainTemplateFolderViewModel(long companyId, long? comFolderCategoryId, long? parentFolderId, long? comTemplateFolderId)
      {
         _companyId = companyId;
         _comFolderCategoryId = comFolderCategoryId;
         _parentFolderId = parentFolderId;
         _comTemplateFolderId = comTemplateFolderId;
      }

      public bool Init()
      {
         // Icons are cleared before refilling, so calling Init again does not duplicate entries.
         var temp = RepositoryLocal.GetComIcons_Folders(_companyId);
         ComIcons.Clear();
         ComIcons.AddRange(temp);
         if (_comTemplateFolderId == null)
         {
            // The parent id is passed on as it is, null included.
            ComTemplateFolder comTemplateFolder = RepositoryCreator.NewComTemplateFolder(_companyId, _comFolderCategoryId.Value, _parentFolderId);
            ComTemplateFolder = comTemplateFolder;
         }
         else
         {
            ComTemplateFolder comTemplateFolder = RepositoryLocal.GetComTemplateFolder_ById(_companyId, _comTemplateFolderId.Value);
            ComTemplateFolder = comTemplateFolder;
         }

         return true;
      }

      public bool SaveChanges()
      {
         return true;
      }

      /// <summary>
      /// Rejects every pending change in the company's context, not only the edits to this folder.
      /// </summary>
      public void CancelChanges()
      {
         RepositoryContext.RejectChanges(_companyId);
      }
      #region INotifyPropertyChanged Members

      public event PropertyChangedEventHandler PropertyChanged;
      public void RaisePropertyChanged(string propertyName)
      {
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }
      #endregion
   }
}
