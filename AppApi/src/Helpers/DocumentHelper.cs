using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MsgReader;
using MsgReader.Outlook;

namespace AppApi.Helpers
{
    /// <summary>
    /// Previews of stored documents and the work folders they are made in.
    /// </summary>
    public static class DocumentHelper
    {
        /// <summary>
        /// The preview of a mail (.msg or .eml): its body as HTML with the mail's header, made by MsgReader in
        /// <paramref name="workingFolder"/>. The names of the mail's attachments are added to <paramref name="attachments"/>
        /// and its message id to <paramref name="mailIds"/>. Other files have no preview here (an empty array).
        /// </summary>
        public static byte[] GeneratePreview(string filePath, string workingFolder, List<string> attachments, List<string> mailIds)
        {
            string extension = Path.GetExtension(filePath).ToLowerInvariant();
            if (extension != ".msg" && extension != ".eml") return new byte[0];

            Directory.CreateDirectory(workingFolder);
            string[] files = new Reader().ExtractToFolder(filePath, workingFolder);
            if (files == null || files.Length == 0) return new byte[0];
            attachments?.AddRange(files.Skip(1).Select(Path.GetFileName));

            string messageId = null;
            if (extension == ".msg")
            {
                using (var message = new Storage.Message(filePath)) messageId = message.Id;
            }
            else
            {
                var eml = MsgReader.Mime.Message.Load(new FileInfo(filePath));
                messageId = eml.Headers?.MessageId;
            }
            if (!string.IsNullOrEmpty(messageId)) mailIds?.Add(messageId);

            return File.ReadAllBytes(files[0]);
        }

        /// <summary>Deletes a work folder with all it holds; a missing folder is no error.</summary>
        public static void DeleteDirectory(string path)
        {
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path)) Directory.Delete(path, true);
        }
    }

}
