// Stand-in for Gnostice.Documents.Controls.WPF.DocumentViewer (Gnostice.Documents.Controls.WPF): the document
// viewer with its zoom and navigation pane settings. Opening a document needs the vendor licence, which the stand-in
// never grants (Gnostice.Documents.Framework), so LoadDocument and Document throw InvalidOperationException.
using System;
using System.IO;
using System.Windows.Controls;
using Gnostice.Documents;

namespace Gnostice.Documents.Controls.WPF
{
    public enum Visibility { Visible, Hidden, Collapsed, Disabled }

    public enum ZoomMode { ActualSize, FitWidth, FitHeight, FitPage, Custom }

    public class ZoomSettings
    {
        public ZoomMode ZoomMode { get; set; } = ZoomMode.ActualSize;
        public double ZoomPercent { get; set; } = 100;
    }

    public class NavigationPaneSettings
    {
        public Visibility Visibility { get; set; } = Visibility.Visible;
    }

    public class DocumentViewer : UserControl
    {
        object _document;

        public ZoomSettings Zoom { get; } = new ZoomSettings();

        public NavigationPaneSettings NavigationPane { get; } = new NavigationPaneSettings();

        /// <summary>The open document (a file path or stream); setting it opens the document.</summary>
        public object Document
        {
            get => _document;
            set
            {
                if (value != null) CheckLicence();
                _document = value;
            }
        }

        public void LoadDocument(Stream stream, string password)
        {
            CheckLicence();
            _document = stream;
        }

        public void CloseDocument() => _document = null;

        public void ZoomIn()
        {
            Zoom.ZoomMode = ZoomMode.Custom;
            Zoom.ZoomPercent = Math.Min(Zoom.ZoomPercent * 1.25, 800);
        }

        public void ZoomOut()
        {
            Zoom.ZoomMode = ZoomMode.Custom;
            Zoom.ZoomPercent = Math.Max(Zoom.ZoomPercent / 1.25, 10);
        }

        static void CheckLicence()
        {
            if (!Framework.IsLicensed) throw new InvalidOperationException(Framework.LicenseError);
        }
    }
}
