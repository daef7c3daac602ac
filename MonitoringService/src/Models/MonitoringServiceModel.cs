using System.IO;
using System.Windows.Threading;

namespace MonitoringService.Models
{
	/// <summary>
	/// A watched folder as breeze/master/0/GetWindowsFolderList lists it, with the watcher and
	/// dispatcher the service gives it.
	/// </summary>
	public class MonitoringServiceModel
	{
		public string ComExternalApplicationCd { get; set; }
		public string ComExternalApplicationName { get; set; }
		public long ComMoniterdFolderId { get; set; }
		public long? CompanyId { get; set; }
		public string WindowsFolder { get; set; }
		public FileSystemWatcher Watcher { get; set; }
		public Dispatcher ChangeDispatcher { get; set; }
	}
}
