using System.IO;
using System.Net.Http;

namespace AppApi.Models
{
    /// <summary>
    /// A file answer whose content was written to a work folder: the folder is deleted when the answer is disposed,
    /// after the content has been sent.
    /// </summary>
    public class FileHttpResponseMessage : HttpResponseMessage
    {
        private readonly string _folder;

        public FileHttpResponseMessage(string folder)
        {
            _folder = folder;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing && !string.IsNullOrEmpty(_folder) && Directory.Exists(_folder))
            {
                try { Directory.Delete(_folder, true); }
                catch (IOException) { }
                catch (System.UnauthorizedAccessException) { }
            }
        }
    }
}
