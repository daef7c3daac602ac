using Nordetra.Models;

namespace Nordetra.Helpers
{
    public static class ApplicationConstants
    {
        /// <summary>Attribute data types by what they hold (ComAtomicDataType ids).</summary>
        public enum ComAtomicDataTypeClassification
        {
            Alphanumeric = AtomicDataTypesEnum.String,
            DateTime = AtomicDataTypesEnum.DateTime,
            Boolean = AtomicDataTypesEnum.Boolean,
            Numeric = AtomicDataTypesEnum.Integer
        }

        /// <summary>Ids in the allowed-operations list of a folder (FolderOperationsEnum).</summary>
        public enum Operations
        {
            View = FolderOperationsEnum.ContentView,
            Update = FolderOperationsEnum.ContentCreationAndModification,
            Cut = FolderOperationsEnum.ContentCut,
            Delete = FolderOperationsEnum.ContentDeletion
        }
    }
}
