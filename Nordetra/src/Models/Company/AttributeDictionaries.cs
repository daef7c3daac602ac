using System.Collections.Generic;

namespace Nordetra.Models.Company
{
    /// <summary>
    /// The attributes a property grid edits, keyed by attribute id (or Gid for a new document);
    /// the values are ComDocumentAttribute, ComFolderAttribute or PseudoComDocumentAttribute.
    /// </summary>
    public class DocumentAttributeDictionary : Dictionary<string, object>
    {
    }

    public class PseudoDocumentAttributeDictionary : Dictionary<string, object>
    {
    }

    public class FolderAttributeDictionary : Dictionary<string, object>
    {
    }
}
