using System;
using System.Collections.Generic;

namespace Nordetra.Models.Company
{
    /// <summary>
    /// The reply of the upload and re-upload services: the stored document and where its file was.
    /// </summary>
    public class FileDescription
    {
        public string objectKind { get; set; }
        public string name { get; set; }
        public string path { get; set; }
        public long size { get; set; }
        public string fullNamePath { get; set; }
        public long parentFolderId { get; set; }
        public long id { get; set; }
    }
}
