/*
 * Wraps a Gnostice WPF document viewer in a preview panel. SetDocument loads a file path into the
 * viewer only when the file has content, and CloseDocumentIfAny releases whatever is loaded. The
 * zoom bar buttons act on the viewer directly. The full-preview and extract buttons do nothing
 * themselves; they raise NewMessage with a command string for the host to act on.
 */
using System;
using System.IO;
using DevExpress.Xpf.Bars;
using Gnostice.Documents.Controls.WPF;

namespace Nordetra.Views.Main.Explorer
{
    public partial class MyDocumentPreviewer
    {
        /// <summary>
        /// Raised with "ShowCompleteDocument" or "DownloadDocument"; the subscriber decides what
        /// each string means.
        /// </summary>
        public event EventHandler<MessageEventArgs> NewMessage;

        public MyDocumentPreviewer()
        {
            InitializeComponent();

            // The navigation pane is collapsed, so the preview shows only the pages.
            DocumentViewer1.NavigationPane.Visibility = Gnostice.Documents.Controls.WPF.Visibility.Collapsed;
        }

        public void SetDocument(string fileNamePath)
        {
            if (!String.IsNullOrEmpty(fileNamePath))
            {
                // FileInfo.Length throws FileNotFoundException for a path that does not exist, and
                // only the zoom step below is inside a try.
                var fileInfo = new FileInfo(fileNamePath);

                // A zero-byte file leaves the viewer unchanged: it keeps the previous document and
                // visibility.
                if (fileInfo.Length > 0) // Check Document Content-Length
                {
                    DocumentViewer1.Visibility = System.Windows.Visibility.Visible;
                    DocumentViewer1.Document = fileNamePath;

                }
            }
            // FitWidth is applied even when no document was loaded, and any exception from the
            // viewer is discarded.
            try
            {
                DocumentViewer1.Zoom.ZoomMode = ZoomMode.FitWidth;
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public void CloseDocumentIfAny()
        {
            // The viewer is closed only when it holds a document, and errors are swallowed, so
            // callers can call this without checking first.
            if (DocumentViewer1.Document != null)
            {
                try
                {
                    DocumentViewer1.CloseDocument();
                }
                catch
                {
                    // ignored
                }
            }
        }

        private void BarButtonItemZoomIn_OnItemClick(object sender, ItemClickEventArgs e)
        {
            DocumentViewer1.ZoomIn();
        }

        private void BarButtonItemZoomOut_OnItemClick(object sender, ItemClickEventArgs e)
        {
            DocumentViewer1.ZoomOut();
        }

        private void BarButtonItemZoomToFitWidth_OnItemClick(object sender, ItemClickEventArgs e)
        {
            DocumentViewer1.Zoom.ZoomMode = ZoomMode.FitWidth;
        }

        private void BarButtonItemZoomToFitHeight_OnItemClick(object sender, ItemClickEventArgs e)
        {
            DocumentViewer1.Zoom.ZoomMode = ZoomMode.FitHeight;
        }

        private void BarButtonItemZoomToFitPage_OnItemClick(object sender, ItemClickEventArgs e)
        {
            DocumentViewer1.Zoom.ZoomMode = ZoomMode.FitPage;
        }

        private void BarButtonItemZoomToActualSize_OnItemClick(object sender, ItemClickEventArgs e)
        {
            DocumentViewer1.Zoom.ZoomMode = ZoomMode.ActualSize;
        }

        private void BarButtonItemGetFullPreview_OnItemClick(object sender, ItemClickEventArgs e)
        {
            NewMessage?.Invoke(this, new MessageEventArgs("ShowCompleteDocument"));
        }

        private void BarButtonItemExtract_OnItemClick(object sender, ItemClickEventArgs e)
        {
            NewMessage?.Invoke(this, new MessageEventArgs("DownloadDocument"));
        }
    }
}
