using Nordetra.Models.Company;

namespace Nordetra.Views.Admin
{
    /// <summary>
    /// A node of a folder category's template tree: the category itself (the root) or one of its
    /// template folders. ItemType names which ("ComFolderCategory" or "ComTemplateFolder").
    /// </summary>
    public class ComFolderCategoryFileSystemItem
    {
        public ComFolderCategoryFileSystemItem(ComFolderCategory comFolderCategory)
        {
            ComFolderCategory = comFolderCategory;
            ItemType = nameof(ComFolderCategory);
            Id = comFolderCategory.Id;
            Name = comFolderCategory.Name;
        }

        public ComFolderCategoryFileSystemItem(ComTemplateFolder comTemplateFolder)
        {
            ComTemplateFolder = comTemplateFolder;
            ItemType = nameof(ComTemplateFolder);
            Id = comTemplateFolder.Id;
            ParentId = comTemplateFolder.ParentFolderId;
            Name = comTemplateFolder.Name;
        }

        public ComFolderCategory ComFolderCategory { get; }
        public ComTemplateFolder ComTemplateFolder { get; }
        public string ItemType { get; }
        public long Id { get; }
        public long? ParentId { get; }
        public string Name { get; }

        public override string ToString()
        {
            return Name;
        }
    }
}
