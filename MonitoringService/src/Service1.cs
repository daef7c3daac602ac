/*
 * A Windows service that logs in to a web API with a password grant, fetches the list of folders
 * to watch, and sends the XML files that appear in them to the API. Each folder gets a
 * FileSystemWatcher whose Created and Renamed events run on that folder's own dispatcher thread
 * and put .xml or .oitxml paths into the shared FileList queue; a startup scan adds files already
 * present. One background thread drains the queue, posts each file or its nodes to the API, and
 * moves the file into a monthly success or errors subfolder. Other background threads log in again
 * about once a day and ask the server to archive at a configured time. OnStart must get the token
 * and the folder list before any of these threads start, because they all read
 * AuthenticationToken.AccessToken and MonitoringServiceModels.
 */
using log4net;
using MonitoringService.Controller;
using MonitoringService.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Xsl;
namespace MonitoringService
{
	public class Service1 : ServiceBase
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Lock object used only by RefreshToken, so that at most one scheduled re-login runs at a
		/// time.
		/// </summary>
		private static readonly object ObjRefreshToken = new object();
		private System.ComponentModel.IContainer components = null;

		public Service1()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Posts a form-encoded password grant to the "Token" endpoint under the WebUrl setting and
		/// deserializes the JSON reply into an AuthenticationToken; every failure is logged and
		/// rethrown to the caller.
		/// </summary>
		public async Task<AuthenticationToken> GetApiToken()
		{
			using (var client = new HttpClient())
			{
				try
				{
					// Set before the request is sent, so a failed attempt also restarts the
					// one-day interval that RefreshToken checks.
					LastTokenTime = DateTime.UtcNow;
					var assembly = Assembly.GetExecutingAssembly();
					FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(assembly.Location);
					var version = fvi.FileVersion;
					var baseUrl = ConfigurationManager.AppSettings["WebUrl"].ToString();
					client.BaseAddress = new Uri(baseUrl);

					// The user name is always "System" and forcelogin is formatted from the bool
					// true, giving "True". The client version is the file version of the running
					// assembly and the application is its assembly name, so the server can turn
					// away a client whose build does not match.
					var response = await client.PostAsync("Token", new StringContent(string.Format("forcelogin={4}&grant_type=password&username={0}&password={1}&client_id={2}&client_secret={3}&client_version={5}"
						+ "&client_application={6}",
						WebUtility.UrlEncode("System"), WebUtility.UrlEncode(ConfigurationManager.AppSettings["Password"]), WebUtility.UrlEncode(ConfigurationManager.AppSettings["ClientId"]), WebUtility.UrlEncode(ConfigurationManager.AppSettings["ClientSecret"]), true,
						WebUtility.UrlEncode(version), WebUtility.UrlEncode(assembly.GetName().Name))
						, Encoding.UTF8, "application/x-www-form-urlencoded"));

					if (!response.IsSuccessStatusCode)
						throw new Exception(response.ReasonPhrase);

					var resultJson = response.Content.ReadAsStringAsync().Result;
					var values = JsonConvert.DeserializeObject<Dictionary<string, string>>(resultJson);
					// The cast to a nullable pair makes FirstOrDefault return null when the reply
					// has no "error" key, rather than a default pair with a null key, so HasValue
					// tells the two cases apart.
					var entry = values.Where(p => p.Key == "error").Select(e => (KeyValuePair<string, string>?)e).FirstOrDefault();
					if (entry.HasValue)
					{
						// Only these four error codes throw; any other "error" value falls through
						// and the reply is still deserialized as a token.
						if (entry.Value.Value == "licenses_exceeded")
						{
							Log.Error("Licenses Exceeded");
							throw new Exception("licenses_exceeded");
						}
						else if (entry.Value.Value == "invalid_client_version")
						{
							Log.Error("Client and server version mismatch. Kindly contact your administrator/nordetra to resolve the issue!");
							throw new Exception("invalid_client_version");
						}
						else if (entry.Value.Value == "invalid_clientId")
						{
							Log.Error("Illegal Application");
							throw new Exception("Illegal Application");
						}
						else if (entry.Value.Value == "invalid_grant")
						{
							Log.Error("Incorrect Login");
							throw new Exception("Incorrect Login");
						}
					}

					var result = JsonConvert.DeserializeObject<AuthenticationToken>(resultJson);
					return result;
				}
				catch (Exception ex)
				{
					// Logs the message, adds a note for transport failures, and rethrows so that
					// OnStart fails and RefreshToken logs the failure again.
					Log.Error(ex.Message);
					if (ex is HttpRequestException)
					{
						Log.Error("An error occured while sending the request!");
					}
					throw;
				}
			}
		}

		/// <summary>
		/// Sends a bearer-authorized GET for the watched-folder list and deserializes the body into
		/// models; the status code is not checked before deserializing.
		/// </summary>
		public async Task<List<MonitoringServiceModel>> GetWindowsFolderList()
		{
			using (var client = new HttpClient())
			{
				try
				{
					var baseUrl = ConfigurationManager.AppSettings["WebUrl"].ToString();
					client.DefaultRequestHeaders.Add("Authorization", "Bearer " + AuthenticationToken.AccessToken);
					var response = await client.GetAsync(baseUrl + "breeze/master/0/GetWindowsFolderList");
					var resultJson = response.Content.ReadAsStringAsync().Result;
					var result = JsonConvert.DeserializeObject<List<MonitoringServiceModel>>(resultJson);
					return result;
				}
				catch (Exception ex)
				{
					Log.Error(ex.Message);
					if (ex is HttpRequestException)
					{
						Log.Error("An error occured while sending the request!");
					}
					throw;
				}
			}
		}

		/// <summary>
		/// Logs the aggregated exception of a task that faulted and does nothing for a task that
		/// completed normally.
		/// </summary>
		void ContinuationAction(Task task)
		{
			if (task.Exception != null)
			{
				Log.Error(task.Exception);
			}
		}
		/// <summary>
		/// Asks the server to archive, but only when the AutoArchive setting is "1". Being async
		/// void, it returns to Archive at its first await and reports errors only to the log.
		/// </summary>
		public async void StartArchiving2()
		{
			using (var client = new HttpClient())
			{
				try
				{
					var baseUrl = ConfigurationManager.AppSettings["WebUrl"].ToString();
					var archiveTimeOut = ConfigurationManager.AppSettings["ArchiveTimeOut"].ToString();
					var autoArchive = ConfigurationManager.AppSettings["AutoArchive"].ToString();
					if (autoArchive == "1")
					{
						client.DefaultRequestHeaders.Add("Authorization", "Bearer " + AuthenticationToken.AccessToken);
						// ArchiveTimeOut is in minutes; 0 means no limit, because a timeout of -1
						// ms is the infinite timeout for HttpClient. A setting of "30" gives a
						// 30-minute timeout.
						if (Convert.ToInt32(archiveTimeOut) == 0)
						{
							client.Timeout = TimeSpan.FromMilliseconds(-1);
						}
						else
						{
							client.Timeout = TimeSpan.FromMinutes((Convert.ToInt32(archiveTimeOut)));
						}
						await client.PostAsync(baseUrl + "breeze/master/0/StartArchiving2", null);
					}
					return;
				}
				catch (Exception ex)
				{
					Log.Error(ex.Message);
					if (ex is HttpRequestException)
					{
						Log.Error("An error occured while sending the request!");
					}
				}
			}
		}

		/// <summary>
		/// Posts one XML chunk to api/postdata/{companyId}/ProcessXmlChunk and reduces the reply to
		/// a code for ProcessQueue: "t:" plus the server's value on success, "q" to queue the file
		/// again later, "r" when the server reports that the file named in the XML does not exist,
		/// and "f" for any other failure.
		/// </summary>
		public async Task<string> ProcessXmlChunk(long comMoniterdFolderId, string comExternalApplicationCd, long? companyId, string xmlChunk)
		{
			using (var client = new HttpClient())
			{
				try
				{
					client.DefaultRequestHeaders.Add("Authorization", "Bearer " + AuthenticationToken.AccessToken);
					var baseUrl = ConfigurationManager.AppSettings["WebUrl"].ToString();
					client.BaseAddress = new Uri(baseUrl);
					XmlChunkModel xmlChunkModel = new XmlChunkModel { ComExternalApplicationWindowsFolderId = comMoniterdFolderId, ComExternalApplicationCd = comExternalApplicationCd, XmlChunk = xmlChunk };
					int count = 0;
					string resultContent;
					// Repeats the post while the reply is an error that contains the SQL Server
					// deadlock-victim text, for at most 6 posts. After six deadlock replies count
					// is 6, the loop ends, and the deadlock check below returns "q".
					do
					{
						count++;
						HttpResponseMessage result = await client.PostAsJsonAsync("api/postdata/" + companyId + "/ProcessXmlChunk", xmlChunkModel);
						resultContent = await result.Content.ReadAsStringAsync();
					} while (count < 6 && resultContent.StartsWith("\"Error:", StringComparison.OrdinalIgnoreCase) && resultContent.ToLower().Contains("was deadlocked on lock resources with another process and has been chosen as the deadlock victim. Rerun the transaction.".ToLower()));

					// The reply is a JSON string, so it keeps its quotes. For "\"Success: 42\"",
					// the prefix is replaced with "t:", giving "t:42\"", and the closing quote is
					// then cut off, leaving "t:42".
					if (resultContent.StartsWith("\"Success: "))
					{
						var tmp = "t:" + resultContent.Substring("\"Success: ".Length);
						tmp = tmp.Substring(0, tmp.Length - 1);
						return tmp;
					}
					Log.Error(resultContent);
					Log.Info(xmlChunk);
					if (resultContent.ToLower().Contains("was deadlocked on lock resources with another process and has been chosen as the deadlock victim. Rerun the transaction.".ToLower()))
						return "q";
					else if (String.Equals(resultContent, "\"Error: The Local Security Authority cannot be contacted\"", StringComparison.CurrentCultureIgnoreCase))
						return "q";
					else if (String.Equals(resultContent, "\"Error: Specified File in XML does not exist.\"", StringComparison.CurrentCultureIgnoreCase))
						return "r";
					else
						return "f";
				}
				catch (Exception ex)
				{
					// Walks down to the innermost exception, because the connection-refused and
					// security-authority messages tested below are those of the underlying cause,
					// not of the wrapping HTTP exception.
					Exception exception = ex;
					for (; exception.InnerException != null; exception = exception.InnerException)
					{

					}
					Log.Error(exception.Message);
					Log.Info(xmlChunk);
					if (exception.Message.StartsWith("Error: The Local Security Authority cannot be contacted", StringComparison.CurrentCultureIgnoreCase))
						return "q";
					if (exception.Message.StartsWith("No connection could be made because the target machine actively refused it", StringComparison.CurrentCultureIgnoreCase))
						return "q";
					return "f";
				}
			}
		}

		/// <summary>
		/// Time of the latest login attempt; RefreshToken logs in again once this is more than a
		/// day old.
		/// </summary>
		public DateTime LastTokenTime = DateTime.UtcNow;
		/// <summary>
		/// Filled by OnStart from the API; each entry carries the folder, its watcher and its
		/// dispatcher, and ProcessQueue finds a file's entry by matching the directory path.
		/// </summary>
		public List<MonitoringServiceModel> MonitoringServiceModels = new List<MonitoringServiceModel>();
		public Thread ArchiveThread;
		public Thread RefreshThread;
		public Thread ProcessThread;
		/// <summary>
		/// True while RefreshToken holds its lock; ProcessQueue waits while it is set so it does
		/// not post with a token that is being replaced.
		/// </summary>
		private bool RefreshTokenInProgress = false;
		// Set by OnStop: the queue loop runs on pool threads after its first await, and ends here.
		private volatile bool Stopping = false;
		/// <summary>
		/// Startup order matters: token, then folder list, then the archive thread, then one
		/// watcher and dispatcher per folder, and only then the scan, refresh and queue threads.
		/// Any failure in the first three steps is logged and rethrown, so the service fails to
		/// start.
		/// </summary>
		protected override void OnStart(string[] args)
		{
			try
			{
				// Wait blocks until login finishes; a failure arrives wrapped in an
				// AggregateException, whose message is what gets logged.
				var getApiToken = GetApiToken();
				getApiToken.Wait();
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message);
				throw;
			}


			try
			{
				var getWindowsFolderList = GetWindowsFolderList();
				getWindowsFolderList.Wait();
				MonitoringServiceModels = getWindowsFolderList.Result;
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message);
				throw;
			}

			try
			{
				// ArchiveOn must be "HH:mm:ss" with three numeric parts; "02:30:00" gives today at
				// 02:30:00 and starts the first run of Archive. Fewer parts or non-numbers throw
				// and stop the start.
				archiveOn = ConfigurationManager.AppSettings["ArchiveOn"].ToString();
				string[] archiveTime = archiveOn.Split(':');

				// get NextArchiveTime as archiveOn
				NextArchiveTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Convert.ToInt32(archiveTime[0]), Convert.ToInt32(archiveTime[1]), Convert.ToInt32(archiveTime[2]));

				ArchiveThread = new Thread(() => Archive()) { IsBackground = true };
				ArchiveThread.Start();
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message);
				throw;
			}
			// Each folder gets its own thread running a dispatcher loop. WaitOne holds OnStart
			// until that thread has stored its dispatcher, so the watcher handlers below never
			// read a null ChangeDispatcher.
			foreach (var monitoringServiceModel in MonitoringServiceModels)
			{
				{
					Log.Info("ComExternalApplicationCd: " + monitoringServiceModel.ComExternalApplicationCd);
					// Create a new thread and a dispatcher for that thread
					var changeDispatcherStarted = new ManualResetEvent(false);
					Action changeThreadHandler = () =>
					{
						// Thread handler extracts the created instance's dispatcher
						monitoringServiceModel.ChangeDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

						// Signal the spawning thread that the dispatcher instance is created
						changeDispatcherStarted.Set();

						// Run the dispatcher until it is shut down
						System.Windows.Threading.Dispatcher.PushFrame(new DispatcherFrame());
					};
					var changeThread = new Thread(() => changeThreadHandler()) { IsBackground = true };
					changeThread.Start();
					changeDispatcherStarted.WaitOne();

					// Watches only the top level of the folder, with a 64 KB event buffer. Each
					// event is handed to the folder's dispatcher with BeginInvoke, so the
					// watcher's own thread returns quickly and the handlers for one folder run one
					// at a time.
					monitoringServiceModel.Watcher = new FileSystemWatcher();
					monitoringServiceModel.Watcher.Path = monitoringServiceModel.WindowsFolder;
					monitoringServiceModel.Watcher.InternalBufferSize = 65536;
					monitoringServiceModel.Watcher.IncludeSubdirectories = false;
					monitoringServiceModel.Watcher.EnableRaisingEvents = true;
					monitoringServiceModel.Watcher.Created += (sender, e) => monitoringServiceModel.ChangeDispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() => OnCreated(sender, e)));
					monitoringServiceModel.Watcher.Renamed += (sender, e) => monitoringServiceModel.ChangeDispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() => OnRenamed(sender, e)));
				}
			}
			Log.Info("Finished Collecting Files ");

			// The scan runs at the same time as the watchers, so a file can be queued twice;
			// ProcessQueue's File.Exists check skips a path whose file has already been moved.
			var initializeMonitoringServices = new Thread(() => InitializeMonitoringServices()) { IsBackground = true };
			initializeMonitoringServices.Start();
			RefreshThread = new Thread(() => RefreshToken()) { IsBackground = true };
			RefreshThread.Start();
			ProcessThread = new Thread(() => ProcessQueue()) { IsBackground = true };
			ProcessThread.Start();
			Log.Info("Process Started");
		}

		/// <summary>
		/// Queues every .xml and .oitxml file already in each watched folder, so files that arrived
		/// while the service was not running are processed too.
		/// </summary>
		private void InitializeMonitoringServices()
		{
			foreach (var monitoringServiceModel in MonitoringServiceModels)
			{
				var files = Directory.GetFiles(monitoringServiceModel.WindowsFolder, "*.xml");
				foreach (var file in files)
				{
					FileList.Enqueue(file);
				}
				var files2 = Directory.GetFiles(monitoringServiceModel.WindowsFolder, "*.oitxml");
				foreach (var file in files2)
				{
					FileList.Enqueue(file);
				}
			}
		}
		/// <summary>
		/// Shared work queue: the watcher handlers, the startup scan and ProcessQueue's retries all
		/// add paths to it, and ProcessQueue is the only reader.
		/// </summary>
		ConcurrentQueue<string> FileList = new ConcurrentQueue<string>();

		/// <summary>
		/// Checks once a day and logs in again when the last attempt is over a day old. The first
		/// check comes just after start and finds a fresh token, so the first re-login happens on
		/// the next check, about a day later.
		/// </summary>
		private async void RefreshToken()
		{
			while (true)
			{
				lock (ObjRefreshToken)
				{
					// Set while the lock is held and cleared after it is released, so ProcessQueue
					// pauses for the whole re-login.
					RefreshTokenInProgress = true;
					if (LastTokenTime.AddDays(1.0) < DateTime.UtcNow)
					{
						try
						{
							var getApiToken = GetApiToken();
							getApiToken.Wait();
						}
						catch (Exception ex)
						{
							// A refused login or a lost network is tried again the next day.
							Log.Error(ex.Message);
						}
					}
				}
				RefreshTokenInProgress = false;
				// One day: 1 day, 0 hours, 0 minutes, 0 seconds, 0 milliseconds.
				var tspan = new TimeSpan(1, 0, 0, 0, 0);
				Thread.Sleep(tspan);
			}
		}

		/// <summary>
		/// Next time Archive should call StartArchiving2; OnStart sets it from ArchiveOn before the
		/// archive thread starts.
		/// </summary>
		public DateTime NextArchiveTime = DateTime.Now;
		public string archiveOn = "00:01:00";
		/// <summary>
		/// If today's archive time has passed, starts an archive and sleeps until that time
		/// tomorrow; otherwise sleeps until today's time. With ArchiveOn "00:01:00" and a start at
		/// 10:00, it archives at once and then sleeps 14 h 1 min. StartArchiving2 is not awaited,
		/// so the sleep begins while the request is still running.
		/// </summary>
		private void Archive()
		{
			while (true)
			{
				if (DateTime.Now > NextArchiveTime)
				{
					StartArchiving2();
					string[] archiveTime = archiveOn.Split(':');
					DateTime tmpNextArchiveTime = DateTime.Now.AddDays(1);
					NextArchiveTime = new DateTime(tmpNextArchiveTime.Year, tmpNextArchiveTime.Month, tmpNextArchiveTime.Day, Convert.ToInt32(archiveTime[0]), Convert.ToInt32(archiveTime[1]), Convert.ToInt32(archiveTime[2]));
					var timeToSleep = NextArchiveTime - DateTime.Now;
					Thread.Sleep(timeToSleep);
				}
				else
				{
					string[] archiveTime = archiveOn.Split(':');
					// get NextArchiveTime as archiveOn
					NextArchiveTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Convert.ToInt32(archiveTime[0]), Convert.ToInt32(archiveTime[1]), Convert.ToInt32(archiveTime[2]));
					var timeToSleep = NextArchiveTime - DateTime.Now;
					Thread.Sleep(timeToSleep);
				}
			}
		}
		/// <summary>
		/// Stops each folder's watcher and dispatcher, aborts the worker threads, empties the
		/// folder list and runs OnStart again, which logs in, reloads the folders and starts new
		/// threads.
		/// </summary>
		private void FreshStart()
		{
			try
			{
				for (int i = 0; i < MonitoringServiceModels.Count; i++)
				{
					MonitoringServiceModels[i].Watcher.Created += (sender, e) => MonitoringServiceModels[i].ChangeDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => OnCreated(sender, e)));
					MonitoringServiceModels[i].Watcher.Renamed += (sender, e) => MonitoringServiceModels[i].ChangeDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => OnRenamed(sender, e)));
					MonitoringServiceModels[i].Watcher.Dispose();
					MonitoringServiceModels[i].Watcher = null;
					MonitoringServiceModels[i].ChangeDispatcher.InvokeShutdown();
					MonitoringServiceModels[i].ChangeDispatcher = null;
				}
				try
				{
					// OnStart below starts the archive and token threads again.
					ArchiveThread.Abort();
					RefreshThread.Abort();
					ProcessThread.Abort();
				}
				catch
				{
				}
				finally
				{
					ProcessThread = null;
				}
			}
			finally
			{
				// The finally block makes the restart happen even when stopping the old watchers
				// or threads throws.
				MonitoringServiceModels.Clear();
				this.OnStart(null);
			}
		}

		/// <summary>
		/// Drains FileList until OnStop sets Stopping, waiting while a token refresh is in
		/// progress. hasError holds each file's outcome: 'f' (the starting value) means success and
		/// the file moves to success, 't' means failure and it moves to errors, and 'q' means it
		/// was queued again and stays where it is.
		/// </summary>
		private async void ProcessQueue()
		{
			int count = 0;
			// Last success value returned by ProcessXmlChunk. When two successive posts return the
			// same value, FreshStart rebuilds watchers and threads, and this loop ends with
			// return.
			string lastGuid = "";
			while (!Stopping)
			{
				if (RefreshTokenInProgress)
				{
					Thread.Sleep(2000);
					continue;
				}
				String fileNamePath = null;
				while (FileList.TryDequeue(out fileNamePath))
				{
					try
					{
						if (File.Exists(fileNamePath))
						{
							string content;
							try
							{
								content = File.ReadAllText(fileNamePath);
							}
							catch (Exception ex)
							{
								FileSystemError<string> error = new FileSystemError<string>("System raised the exception! System will retry processing it next time!");
								Log.Fatal(error, ex);
								// A file that cannot be read yet, for example because it is still
								// being written, goes back to the end of the queue.
								FileList.Enqueue(fileNamePath);
								continue;
							}
							char hasError = 'f';
							FileInfo fileInfo1 = new FileInfo(fileNamePath);
							// First throws when no folder matches the file's directory; the outer
							// catch logs it, and the path is not queued again.
							var monitoringServiceModel = MonitoringServiceModels.First(p => p.WindowsFolder == fileInfo1.Directory.FullName);
							// Folders with code "NA" hold a list of files; each file node under
							// the listoffiles root is posted separately.
							if (monitoringServiceModel.ComExternalApplicationCd == "NA")
							{
								var xml = new XmlDocument();
								xml.LoadXml(content);
								XmlNodeList xnList = xml.SelectNodes("/listoffiles/file");
								foreach (XmlNode xn in xnList)
								{
									StringReader sr = new StringReader(xn.OuterXml);
									string dataTag = sr.ReadToEnd();
									try
									{
										var task = await ProcessXmlChunk(monitoringServiceModel.ComMoniterdFolderId, monitoringServiceModel.ComExternalApplicationCd, monitoringServiceModel.CompanyId, dataTag);
										if (task.StartsWith("t:"))
										{
											var tmpGuid = task.Substring(2);
											if (tmpGuid.ToLower() == lastGuid.ToLower())
											{
												// our nordetra file system watcher might go off, restart it
												Log.Info("Trying to Restart Nordetra FileSystem Watcher!");
												FreshStart();
												Log.Info("Nordetra FileSystem Watcher restarted!");
												return;
											}
											else
											{
												lastGuid = tmpGuid;
											}
										}

										// A "q" queues the whole file again and stops at this
										// node, so the nodes already posted from it are posted
										// again on the next pass.
										if (task == "q")
										{
											FileList.Enqueue(fileNamePath);
											hasError = 'q';
											break;
										}
										else if (task == "f")
										{
											// A failed node marks the whole file as failed, but
											// the remaining nodes are still posted.
											hasError = 't';
										}
									}
									catch (Exception ex)
									{
										var msg = ex.Message;
										Log.Error(msg);
										hasError = 't';
									}
								}
							}
							else
							{
								var fileInfo = new FileInfo(fileNamePath);
								// The stylesheet is chosen by the folder's application name, from
								// the xsl folder under the service's base directory.
								var xslPath = AppDomain.CurrentDomain.BaseDirectory + "\\xsl\\" + monitoringServiceModel.ComExternalApplicationName + ".xsl";
								try
								{
									if (String.Compare(fileInfo.Extension, ".oitxml", StringComparison.InvariantCultureIgnoreCase) == 0)
									{
										content = File.ReadAllText(fileNamePath);
									}
									else
									{
										content = TransformXml(content, xslPath);
									}
								}
								catch (Exception e)
								{
									// A file that cannot be transformed goes to errors\yyyyMM with
									// the UTC time added to its name: orders.xml moved at 14:05:09
									// UTC becomes "orders - 140509.xml".
									Log.Error("Error applying the xsl to file " + monitoringServiceModel.ComExternalApplicationCd + "/" + fileNamePath + " : " + e.Message);
									var now = DateTime.UtcNow;
									var failedDirectory = Path.Combine(fileInfo.DirectoryName, "errors", now.ToString("yyyyMM"));
									Directory.CreateDirectory(failedDirectory);
									var fileWithoutExtension = fileInfo.Name.Substring(0, fileInfo.Name.Length - fileInfo.Extension.Length);
									var fileNewName = fileWithoutExtension + now.ToString(" - HHmmss") + fileInfo.Extension;
									fileNewName = Path.Combine(failedDirectory, fileNewName);
									File.Move(fileNamePath, fileNewName);
									Log.Error("File " + fileNamePath + " moved to directory " + failedDirectory);
									continue;
								}
								// An .oitxml file holds a single record and is posted whole, with
								// no transform.
								if (String.Compare(fileInfo.Extension, ".oitxml", StringComparison.InvariantCultureIgnoreCase) == 0)
								{
									try
									{
										var task = await ProcessXmlChunk(monitoringServiceModel.ComMoniterdFolderId, monitoringServiceModel.ComExternalApplicationCd, monitoringServiceModel.CompanyId, content);
										if (task.StartsWith("t:"))
										{
											var tmpGuid = task.Substring(2);
											if (tmpGuid.ToLower() == lastGuid.ToLower())
											{
												// our nordetra file system watcher might go off, restart it
												Log.Info("Trying to Restart Nordetra FileSystem Watcher!");
												FreshStart();
												Log.Info("Nordetra FileSystem Watcher restarted!");
												return;
											}
											else
											{
												lastGuid = tmpGuid;
											}
										}

										if (task == "q")
										{
											FileList.Enqueue(fileNamePath);
											hasError = 'q';
										}
										else if (task == "r")
										{
											// file is not ready.. check if the creation is one day old. we should pass this error. else give file locked error
											if (String.Compare(fileInfo.Extension, ".oitxml", StringComparison.InvariantCultureIgnoreCase) == 0)
											{
												// A missing referenced file is waited for during one
												// day after the .oitxml file was created. Created at
												// 09:00, the file is queued again on each pass until
												// 09:00 the next day, and after that it is marked as
												// failed.
												var create_date = System.IO.File.GetCreationTime(fileNamePath);
												create_date = create_date.AddDays(1);
												if (DateTime.Now > create_date)
												{
													hasError = 't';
												}
												else
												{
													FileList.Enqueue(fileNamePath);
													continue;
												}
											}
										}
										else if (task == "f")
										{
											hasError = 't';
										}
									}
									catch (Exception ex)
									{
										var msg = ex.Message;
										Log.Error(msg);
										hasError = 't';
									}
								}
								else
								{
									// Other files are posted one data node at a time, taken from
									// the children of the transformed document's root.
									var xml = new XmlDocument();
									xml.LoadXml(content);
									XmlNodeList xnList = xml.SelectNodes("/VELTEVIK/data");
									foreach (XmlNode xn in xnList)
									{
										StringReader sr = new StringReader(xn.OuterXml);
										string dataTag = sr.ReadToEnd();
										try
										{
											var task = await ProcessXmlChunk(monitoringServiceModel.ComMoniterdFolderId, monitoringServiceModel.ComExternalApplicationCd, monitoringServiceModel.CompanyId, dataTag);
											if (task.StartsWith("t:"))
											{
												var tmpGuid = task.Substring(2);
												if (tmpGuid.ToLower() == lastGuid.ToLower())
												{
													// our nordetra file system watcher might go off, restart it
													Log.Info("Trying to Restart Nordetra FileSystem Watcher!");
													FreshStart();
													Log.Info("Nordetra FileSystem Watcher restarted!");
													return;
												}
												else
												{
													lastGuid = tmpGuid;
												}
											}

											if (task == "q")
											{
												FileList.Enqueue(fileNamePath);
												hasError = 'q';
												break;
											}
											else if (task == "r")
											{
												// specified file does not exist yet, save this record to its own .oitxml file
												var directoryPath = fileInfo.DirectoryName;
												var newGuid = Guid.NewGuid().ToString();
												var veltevikXml = Path.Combine(directoryPath, newGuid + ".oitxml");
												File.WriteAllText(veltevikXml, dataTag);
											}
											else if (task == "f")
											{
												hasError = 't';
											}
										}
										catch (Exception ex)
										{
											var msg = ex.Message;
											Log.Error(msg);
											hasError = 't';
										}
									}
								}
							}
							// Failed files are moved only if they still exist, since a file may
							// already have been moved by an earlier pass over a duplicate path.
							if (hasError == 't')
							{
								try
								{
									if (File.Exists(fileNamePath))
									{
										var fileInfo = new FileInfo(fileNamePath);
										var now = DateTime.UtcNow;
										var failedDirectory = Path.Combine(fileInfo.DirectoryName, "errors", now.ToString("yyyyMM"));

										Directory.CreateDirectory(failedDirectory);
										var fileWithoutExtension = fileInfo.Name.Substring(0, fileInfo.Name.Length - fileInfo.Extension.Length);
										var fileNewName = fileWithoutExtension + now.ToString(" - HHmmss") + fileInfo.Extension;
										fileNewName = Path.Combine(failedDirectory, fileNewName);
										File.Move(fileNamePath, fileNewName);
										Log.Error("File " + fileNamePath + " moved to directory " + failedDirectory);
									}
								}
								catch (Exception ex)
								{
									FileSystemError<string> error = new FileSystemError<string>("System raised the exception!");
									Log.Fatal(error, ex);
								}
							}
							else if (hasError == 'f')
							{
								try
								{
									var fileInfo = new FileInfo(fileNamePath);
									var now = DateTime.UtcNow;
									var successDirectory = Path.Combine(fileInfo.DirectoryName, "success", now.ToString("yyyyMM"));

									Directory.CreateDirectory(successDirectory);
									var fileWithoutExtension = fileInfo.Name.Substring(0, fileInfo.Name.Length - fileInfo.Extension.Length);
									var fileNewName = fileWithoutExtension + now.ToString(" - HHmmss") + fileInfo.Extension;
									fileNewName = Path.Combine(successDirectory, fileNewName);
									File.Move(fileNamePath, fileNewName);
								}
								catch (Exception ex)
								{
									FileSystemError<string> error = new FileSystemError<string>("System raised the exception!");
									Log.Fatal(error, ex);
								}
							}
						}

					}
					catch (Exception e)
					{
						FileSystemError<string> error = new FileSystemError<string>("System raised the exception!");
						Log.Fatal(error, e);
					}
					// Short pause between files; the 2-second pause below applies only once the
					// queue is empty.
					Thread.Sleep(10);
				}
				Thread.Sleep(2000);
			}
		}
		/// <summary>
		/// Parses the input, loads the stylesheet from disk on every call, and transforms only the
		/// root element's markup, so anything outside the root element is not passed to the
		/// stylesheet. An error in the XML or the stylesheet is thrown to the caller.
		/// </summary>
		public string TransformXml(string data, string xslFileName)
		{
			var doc = new XmlDocument();
			doc.LoadXml(data);
			XslCompiledTransform transform = new XslCompiledTransform();
			transform.Load(xslFileName);
			var writer = new StringWriter();
			XmlReader reader = new XmlTextReader(new StringReader(doc.DocumentElement.OuterXml));
			transform.Transform(reader, null, writer);
			var content = writer.ToString();
			return content;
		}

		/// <summary>
		/// Queues a renamed file only if it still exists and its new extension is .xml or .oitxml,
		/// compared without regard to case, so renaming a temporary file to .xml brings it in.
		/// </summary>
		private void OnRenamed(object sender, RenamedEventArgs e)
		{
			if (System.IO.File.Exists(e.FullPath))
			{
				var fileInfo = new FileInfo(e.FullPath);
				if (String.Equals(fileInfo.Extension, ".xml", StringComparison.InvariantCultureIgnoreCase))
				{
					FileList.Enqueue(e.FullPath);
				}
				if (String.Equals(fileInfo.Extension, ".oitxml", StringComparison.InvariantCultureIgnoreCase))
				{
					FileList.Enqueue(e.FullPath);
				}
			}
		}
		/// <summary>
		/// Queues by extension only, without checking that the file exists; ProcessQueue's
		/// File.Exists check deals with files that are gone.
		/// </summary>
		private void OnCreated(object sender, FileSystemEventArgs e)
		{
			var fileInfo = new FileInfo(e.FullPath);
			if (String.Equals(fileInfo.Extension, ".xml", StringComparison.InvariantCultureIgnoreCase))
			{
				FileList.Enqueue(e.FullPath);
			}
			if (String.Equals(fileInfo.Extension, ".oitxml", StringComparison.InvariantCultureIgnoreCase))
			{
				FileList.Enqueue(e.FullPath);
			}
		}
		/// <summary>
		/// Stopping makes ProcessQueue end after it has emptied the queue. Shutting down each
		/// dispatcher ends the PushFrame loop on that folder's thread, and disposing the watcher
		/// stops its events.
		/// </summary>
		protected override void OnStop()
		{
			Stopping = true;
			foreach (var monitoringServiceModel in MonitoringServiceModels)
			{
				monitoringServiceModel.Watcher.Dispose();
				monitoringServiceModel.ChangeDispatcher.InvokeShutdown();
			}
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// AutoLog false stops ServiceBase from writing its own start and stop entries to the event
		/// log.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// Service1
			// 
			this.AutoLog = false;
			this.ServiceName = "Nordetra FileSystem Watcher";
		}
	}
}
