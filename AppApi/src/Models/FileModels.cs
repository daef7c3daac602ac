/*
 * Plain data shapes carried between the API and its callers: the description of a stored file
 * answered after an upload, a download's content stream with its name, length, dates and latest
 * version id, and the three fields of a password reset request. They hold no logic of their own;
 * FileDescription is the only one with a constructor.
 */
using System;
using System.IO;

namespace AppApi.Models
{
    /// <summary>What an upload answers about the stored file (the client reads the same fields).</summary>
    public class FileDescription
    {
        public string objectKind { get; set; }
        public string name { get; set; }
        public string path { get; set; }
        public long size { get; set; }
        public string fullNamePath { get; set; }
        public long parentFolderId { get; set; }
        /// <summary>
        /// The constructor does not take or set it, so it stays 0 until assigned after
        /// construction.
        /// </summary>
        public long id { get; set; }

        public FileDescription(string objectKind, string name, string path, long size, string fullNamePath, long parentFolderId)
        {
            this.objectKind = objectKind;
            this.name = name;
            this.path = path;
            this.size = size;
            this.fullNamePath = fullNamePath;
            this.parentFolderId = parentFolderId;
        }
    }

    /// <summary>A document's content (or preview) as read for a download.</summary>
    public class FileDownloadModel
    {
        public string FileName { get; set; }
        public long ContentLength { get; set; }
        /// <summary>
        /// Nothing in this class opens or disposes the stream; the reader of the model has to
        /// dispose it after the content is sent.
        /// </summary>
        public Stream Content { get; set; }
        public DateTimeOffset CreationDateTime { get; set; }
        public DateTimeOffset ModificationDateTime { get; set; }
        public long DocumentLatestVersionId { get; set; }
    }

    /// <summary>The body of api/resetpassword/0/ResetPassword.</summary>
    public class ResetPasswordViewModel
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
    }
}
