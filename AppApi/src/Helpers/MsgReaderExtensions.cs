using System.IO;
using MsgReader;
using MsgReader.Outlook;

namespace AppApi.Helpers
{
    /// <summary>
    /// MsgReader 6.x has no Reader.GetDocumentType. This gives the kind of a mail file as the callers
    /// store it in the DOCUMENT TYPE attribute: "email" for an .eml file and for an .msg mail, the
    /// lower-case message type (for example "contact") for other .msg items, and null for any other file.
    /// </summary>
    public static class MsgReaderExtensions
    {
        public static string GetDocumentType(this Reader reader, string fileName)
        {
            switch (Path.GetExtension(fileName)?.ToLowerInvariant())
            {
                case ".eml":
                    return "email";
                case ".msg":
                    using (var message = new Storage.Message(fileName))
                    {
                        var type = message.Type.ToString();
                        return type.StartsWith("Email") ? "email" : type.ToLowerInvariant();
                    }
                default:
                    return null;
            }
        }
    }
}
