namespace MonitoringService.Models
{
	/// <summary>The body of api/postdata/{companyId}/ProcessXmlChunk: one record of a watched folder's file.</summary>
	public class XmlChunkModel
	{
		public long ComExternalApplicationWindowsFolderId { get; set; }
		public string ComExternalApplicationCd { get; set; }
		public string XmlChunk { get; set; }
	}
}
