namespace AppApi.Models
{
    /// <summary>
    /// One watched folder as breeze/master/0/GetWindowsFolderList returns it to the monitoring service.
    /// </summary>
    public class MonitoringServiceModel
    {
        public string ComExternalApplicationCd { get; set; }
        public string ComExternalApplicationName { get; set; }
        public long ComMoniterdFolderId { get; set; }
        public long? CompanyId { get; set; }
        public string CompanyName { get; set; }
        public string WindowsFolder { get; set; }
    }
}
