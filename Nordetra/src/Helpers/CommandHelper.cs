using System;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;

namespace Nordetra.Helpers
{
    public static class CommandHelper
    {
        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

        private const byte VK_CONTROL = 0x11;
        private const byte VK_C = 0x43;
        private const uint KEYEVENTF_KEYUP = 0x2;

        /// <summary>
        /// Presses Ctrl+C in the window that has the focus, so the text selected there lands on the
        /// clipboard (the hot keys read it a moment later).
        /// </summary>
        public static void SendCtrlC()
        {
            keybd_event(VK_CONTROL, 0, 0, UIntPtr.Zero);
            keybd_event(VK_C, 0, 0, UIntPtr.Zero);
            keybd_event(VK_C, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
            keybd_event(VK_CONTROL, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
        }

        /// <summary>The clipboard's text without surrounding blanks, or null when it holds none.</summary>
        public static string GetClipboardText()
        {
            // The clipboard may still be held by the program that copied; try a few times.
            for (var attempt = 0; attempt < 5; attempt++)
            {
                try
                {
                    if (!Clipboard.ContainsText())
                        return null;
                    var text = Clipboard.GetText().Trim();
                    return text == "" ? null : text;
                }
                catch (COMException)
                {
                    Thread.Sleep(50);
                }
            }
            return null;
        }

        /// <summary>
        /// The paste request the server reads: "targetFolderId\t\t\tOperation\t\t\tKind\tid\t\tKind\tid…".
        /// Empty when the clipboard data names no object.
        /// </summary>
        public static string GetDataString(long targetComFolderId, string clipboardData)
        {
            if (string.IsNullOrEmpty(clipboardData))
                return "";
            var parts = clipboardData.Split(new[] { "\t\t\t" }, StringSplitOptions.None);
            if (parts.Length != 2 || parts[1] == "")
                return "";
            return targetComFolderId + "\t\t\t" + clipboardData;
        }

        /// <summary>Sends the copy or cut to the company service (ProcessPasteOperation).</summary>
        public static async Task PasteContentsFromClipboard(string dataString, long companyId)
        {
            var em = App.EntityManagerProvider.GetCompany(companyId);
            var content = new StringContent(JsonConvert.SerializeObject(new { dataString }), Encoding.UTF8, "application/json");
            var response = await em.DataService.HttpClient.PostAsync("ProcessPasteOperation", content);
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(response.ReasonPhrase);
            }
        }
    }
}
