namespace MonitoringService.Models
{
	/// <summary>A file handling error, logged as the message it carries.</summary>
	public class FileSystemError<T>
	{
		public T Error { get; }

		public FileSystemError(T error)
		{
			Error = error;
		}

		public override string ToString()
		{
			return Error?.ToString();
		}
	}
}
