/*
 * Shows a file in a WPF control in one of two ways. A .msg file is extracted to a folder and its
 * body text is shown in an HTML panel, with a browser control as fallback. Any other file is
 * loaded into the Gnostice document viewer, after spreadsheets are test-converted under a time
 * limit. Links and navigations in the HTML views are cancelled, and targets inside the extraction
 * folder are passed to the enclosing DocumentInformationView. SetDocument fills the fs and
 * tempDirectory fields that CloseDocumentIfAny and the link handlers use later.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Navigation;
using DevExpress.Xpf.Bars;
using Gnostice.Documents;
using Gnostice.Documents.Controls.WPF;
using MsgReader;
using Nordetra.Helpers;
using TheArtOfDev.HtmlRenderer.Core.Entities;
using TheArtOfDev.HtmlRenderer.WPF;
using Visibility = System.Windows.Visibility;

namespace Nordetra.Views.Main.Explorer
{
    /// <summary>
    /// Interaction logic for MyDocumentViewer.xaml
    /// </summary>
    public partial class MyDocumentViewer
    {
        /// <summary>
        /// The Gnostice viewer reads from this stream, so it stays open after SetDocument returns
        /// and is closed only by CloseDocumentIfAny.
        /// </summary>
        private FileStream fs = null;

        /// <summary>
        /// The folder a .msg file was extracted into; ResolveInTempDirectory returns null while it
        /// is null or empty.
        /// </summary>
        private string tempDirectory = null;

        public MyDocumentViewer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false only when an .xlsx or .xls file (any case) does not convert within the
        /// time limit; every other extension returns true at once.
        /// </summary>
        public bool GetPreview(string fileNamePath, string fileExtension)
        {
            FileInfo fileInfo = new FileInfo(fileNamePath);
            string sPrealodExtensions = ".XLSX,.XLS";
            List<string> preloadExtensionTypes = sPrealodExtensions.Split(',').ToList();

            string fext = fileExtension ?? fileInfo.Extension;

            if (!preloadExtensionTypes.Any(p => string.Equals(p, fext, StringComparison.CurrentCultureIgnoreCase)) &&
              !preloadExtensionTypes.Any(p => string.Equals(p, fext, StringComparison.CurrentCultureIgnoreCase)))
                return true;

            var docConvtr = new DocumentConverter();
            var conversionMode = ConversionMode.Speed;
            EncoderSettings encoderSettings = null;
            // Only page 1 is converted; the output streams are not kept, because the result only
            // tells whether conversion finished in time.
            var outputFormat = "PDF";
            ConverterSettings convtrSettings = new ConverterSettings()
            {
                PageRange = PageRange.CustomRange,
                CustomPageRange = "1"
            };

            using (var ms = new MemoryStream())
            {
                using (var fs = File.OpenRead(fileNamePath))
                {
                    fs.CopyTo(ms);
                    ms.Position = 0;
                    int timeoutMilliseconds = 3000;
                    // The event is set only after ConvertToStream returns normally. If conversion
                    // throws, the exception is swallowed and the event stays unset, so a failing
                    // file also gives false after 3000 ms.
                    var wait = new System.Threading.ManualResetEvent(false);
                    var runningThread = new System.Threading.Thread(
                    () =>
                    {
                        try
                        {
                            List<Stream> list = docConvtr.ConvertToStream(ms, outputFormat, conversionMode, encoderSettings, convtrSettings, "");
                            wait.Set();
                        }
                        catch (Exception)
                        {
                        }
                    });
                    runningThread.Start();
                    var didTaskComplete = wait.WaitOne(timeoutMilliseconds);
                    if (!didTaskComplete)
                    {
                        // Aborting the worker stops a stuck conversion from running on after the
                        // caller has moved on.
                        runningThread.Abort();
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the display path by extension: .msg (any case) goes to the HTML views and
        /// anything else to the Gnostice viewer. Each path collapses the controls the other path
        /// uses.
        /// </summary>
        public void SetDocument(string documentName, string fileNamePath, string fileExtension)
        {
            FileInfo fileInfo = new FileInfo(fileNamePath);

            string fext = fileExtension ?? fileInfo.Extension;
            if (string.Equals(fext, ".msg", StringComparison.InvariantCultureIgnoreCase))
            {
                MyGnosticeView.Visibility = Visibility.Collapsed;

                tempDirectory = RegistryHelper.CreateSubFolder(fileInfo.DirectoryName);

                var msgReader = new Reader();

                var attachmentsBytes = new byte[0];

                try
                {
                    // MsgReader writes the body first and then the attachments.
                    var extractFileNamesCreated = msgReader.ExtractToFolder(fileNamePath, tempDirectory);
                    // If extraction creates no files, indexing throws here, and the exception is
                    // logged to the console and rethrown.
                    attachmentsBytes = File.ReadAllBytes(extractFileNamesCreated[0]);
                }
                catch (Exception exp)
                {
                    Console.WriteLine(exp);
                    throw;
                }

                // The bytes are decoded as UTF-8 whatever encoding the body uses.
                var content = Encoding.UTF8.GetString(attachmentsBytes);
                // If the HTML panel rejects the content, the browser control shows it instead
                // through NavigateToString.
                try
                {
                    MyWebBrowser.Text = content;
                    MyWebBrowser2.Visibility = Visibility.Collapsed;
                }
                catch (Exception)
                {
                    MyWebBrowser.Visibility = Visibility.Collapsed;
                    MyWebBrowser2.Visibility = Visibility.Visible;
                    MyWebBrowser2.NavigateToString(content);
                }
            }
            else
            {
                MyWebBrowser.Visibility = Visibility.Collapsed;
                MyWebBrowser2.Visibility = Visibility.Collapsed;

                // When the result is false, the viewer is left without a document, but the pane
                // and zoom settings below are still applied.
                bool resultGetPreview = GetPreview(fileNamePath, fext);
                if (resultGetPreview)
                {
                    // FileShare.Read lets other readers open the file while the viewer holds it.
                    fs = File.Open(fileNamePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    MyGnosticeView.LoadDocument(fs, "");
                }
                MyGnosticeView.NavigationPane.Visibility = Gnostice.Documents.Controls.WPF.Visibility.Disabled;
                MyGnosticeView.Zoom.ZoomMode = Gnostice.Documents.Controls.WPF.ZoomMode.FitWidth;
            }
        }

        /// <summary>
        /// Closes the viewer before the stream it was loaded from. Any exception is swallowed, so
        /// this can be called when nothing is loaded.
        /// </summary>
        public void CloseDocumentIfAny()
        {
            try
            {
                MyGnosticeView.CloseDocument();
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Toolbar handlers forward each button to the viewer's zoom step or zoom mode.
        /// </summary>
        private void BarButtonItemZoomIn_OnItemClick(object sender, ItemClickEventArgs e)
        {
            MyGnosticeView.ZoomIn();
        }

        private void BarButtonItemZoomOut_OnItemClick(object sender, ItemClickEventArgs e)
        {
            MyGnosticeView.ZoomOut();
        }

        private void BarButtonItemZoomToFitWidth_OnItemClick(object sender, ItemClickEventArgs e)
        {
            MyGnosticeView.Zoom.ZoomMode = ZoomMode.FitWidth;
        }

        private void BarButtonItemZoomToFitHeight_OnItemClick(object sender, ItemClickEventArgs e)
        {
            MyGnosticeView.Zoom.ZoomMode = ZoomMode.FitHeight;
        }

        private void BarButtonItemZoomToFitPage_OnItemClick(object sender, ItemClickEventArgs e)
        {
            MyGnosticeView.Zoom.ZoomMode = ZoomMode.FitPage;
        }

        private void BarButtonItemZoomToActualSize_OnItemClick(object sender, ItemClickEventArgs e)
        {
            MyGnosticeView.Zoom.ZoomMode = ZoomMode.ActualSize;
        }

        /// <summary>
        /// Cancels every navigation that has a Uri, so the control never leaves the shown content;
        /// a navigation without a Uri proceeds. A Uri with an empty host and a non-empty local
        /// path, such as a file Uri, is first resolved against the extraction folder and rendered
        /// if it lies inside.
        /// </summary>
        private void MyWebBrowser_OnNavigating(object sender, NavigatingCancelEventArgs e)
        {
            if (e.Uri != null && e.Uri.LocalPath != "" && e.Uri.Host == "")
            {
                string filePath = ResolveInTempDirectory(e.Uri.LocalPath);
                if (filePath != null)
                {
                    DocumentInformationView documentMeta = DevExpress.Xpf.Core.Native.LayoutHelper.FindLayoutOrVisualParentObject<DocumentInformationView>(sender as System.Windows.DependencyObject);
                    documentMeta.RenderFile(filePath);
                }
                e.Cancel = true;
            }
            else
            {
                if (e.Uri != null)
                { e.Cancel = true; }
            }
        }


        /// <summary>
        /// A link without a colon, such as "image001.png", is taken as relative to the extraction
        /// folder. Links like "http:" or "C:" are only marked handled, so they are not followed.
        /// </summary>
        private void MyWebBrowser_OnLinkClicked(object sender, RoutedEvenArgs<HtmlLinkClickedEventArgs> args)
        {
            if (!args.Data.Link.Contains(":"))
            {
                string filePath = ResolveInTempDirectory(args.Data.Link);
                if (filePath != null)
                {
                    DocumentInformationView documentMeta = DevExpress.Xpf.Core.Native.LayoutHelper.FindLayoutOrVisualParentObject<DocumentInformationView>(sender as System.Windows.DependencyObject);
                    documentMeta.RenderFile(filePath);
                }

                args.Data.Handled = true;
                args.Handled = true;
            }
            else
            {
                args.Data.Handled = true;
                args.Handled = true;
            }
        }

        /// <summary>
        /// Returns the full path of link inside tempDirectory, or null when it would fall outside
        /// or cannot be parsed.
        /// </summary>
        private string ResolveInTempDirectory(string link)
        {
            if (string.IsNullOrEmpty(tempDirectory) || string.IsNullOrEmpty(link))
                return null;

            try
            {
                // The base ends in exactly one separator so the prefix test cannot match a sibling
                // folder. For example, with base C:\t\a\, the path C:\t\ab\x.txt is rejected.
                string basePath = Path.GetFullPath(tempDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // With base C:\t\a\, "sub\f.pdf" becomes C:\t\a\sub\f.pdf and is kept, while
                // "..\f.pdf" becomes C:\t\f.pdf and gives null. A rooted link replaces the base in
                // Path.Combine and fails the same test.
                string fullPath = Path.GetFullPath(Path.Combine(basePath, link));
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
            }
            catch (Exception)
            {
                // A path GetFullPath cannot parse, such as one with invalid characters, is
                // reported as null.
                return null;
            }
        }

    }
}
