namespace AppApi.Models
{
    /// <summary>
    /// The body of api/postdata/{companyId}/ProcessXmlChunk, as the monitoring service posts it: one record
    /// of a watched folder's file, the external application code ("NA" for a native folder) and the id of
    /// the watched folder (ComExternalApplicationWindowsFolder, or MstNativeWindowsFolder for "NA").
    /// </summary>
    public class XmlChunkModel
    {
        public long ComExternalApplicationWindowsFolderId { get; set; }
        public string ComExternalApplicationCd { get; set; }
        public string XmlChunk { get; set; }
    }
}
