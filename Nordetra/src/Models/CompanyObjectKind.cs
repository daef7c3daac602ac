namespace Nordetra.Models
{
    /// <summary>
    /// ComAttribute.ApplicableObjectKind values (FileSystemObjectsEnum) as int constants, so they
    /// compare with the nullable int directly.
    /// </summary>
    public static class CompanyObjectKind
    {
        public const int DocumentClass = (int)FileSystemObjectsEnum.Document;
        public const int FolderCategory = (int)FileSystemObjectsEnum.Folder;
    }

    public enum EnumObjectKind
    {
        ComDocument = FileSystemObjectsEnum.Document,
        ComFolder = FileSystemObjectsEnum.Folder
    }
}
