// Stand-in for TheArtOfDev.HtmlRenderer.WPF.HtmlPanel (HtmlRenderer.WPF): shows HTML text as a WPF FlowDocument in
// a scroll viewer: paragraphs and line breaks become paragraphs, <a href> becomes a hyperlink that raises
// LinkClicked (and is opened by the shell unless a handler sets Handled), other tags are dropped and entities decoded.
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TheArtOfDev.HtmlRenderer.Core.Entities;

namespace TheArtOfDev.HtmlRenderer.WPF
{
    public class RoutedEvenArgs<T> : RoutedEventArgs where T : class
    {
        public RoutedEvenArgs(RoutedEvent routedEvent, object source, T data) : base(routedEvent, source) { Data = data; }
        public T Data { get; }
    }

    public delegate void RoutedEventHandler<T>(object sender, RoutedEvenArgs<T> args) where T : class;

    public class HtmlPanel : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(HtmlPanel), new PropertyMetadata(null, (d, e) => ((HtmlPanel)d).Render((string)e.NewValue)));

        public static readonly RoutedEvent LinkClickedEvent = EventManager.RegisterRoutedEvent(
            "LinkClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler<HtmlLinkClickedEventArgs>), typeof(HtmlPanel));

        readonly FlowDocumentScrollViewer _viewer = new FlowDocumentScrollViewer();

        public HtmlPanel()
        {
            AddVisualChild(_viewer);
        }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        public event RoutedEventHandler<HtmlLinkClickedEventArgs> LinkClicked
        {
            add { AddHandler(LinkClickedEvent, value); }
            remove { RemoveHandler(LinkClickedEvent, value); }
        }

        protected override int VisualChildrenCount => 1;

        protected override System.Windows.Media.Visual GetVisualChild(int index) => _viewer;

        protected override Size MeasureOverride(Size constraint) { _viewer.Measure(constraint); return _viewer.DesiredSize; }

        protected override Size ArrangeOverride(Size arrangeBounds) { _viewer.Arrange(new Rect(arrangeBounds)); return arrangeBounds; }

        void Render(string html)
        {
            var doc = new FlowDocument();
            // Script, style and head elements are removed together with their contents, so style
            // rules have no effect in this stub, unlike HtmlRenderer, which applies CSS from style
            // blocks.
            html = Regex.Replace(html ?? "", @"<(script|style|head)[^>]*>.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            foreach (var block in Regex.Split(html, @"<\s*(?:br|/p|/div|/tr|/li|/h\d)\s*/?>", RegexOptions.IgnoreCase))
            {
                var paragraph = new Paragraph();
                int at = 0;
                foreach (Match m in Regex.Matches(block, @"<a\s[^>]*href\s*=\s*[""']?(?<href>[^""'\s>]*)[""']?[^>]*>(?<text>.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
                {
                    AddText(paragraph, block.Substring(at, m.Index - at));
                    var link = new Hyperlink(new Run(Plain(m.Groups["text"].Value)));
                    var href = WebUtility.HtmlDecode(m.Groups["href"].Value);
                    link.Click += (s, e) => OnLinkClicked(href);
                    paragraph.Inlines.Add(link);
                    at = m.Index + m.Length;
                }
                AddText(paragraph, block.Substring(at));
                if (paragraph.Inlines.Count > 0) doc.Blocks.Add(paragraph);
            }
            _viewer.Document = doc;
        }

        static void AddText(Paragraph p, string html)
        {
            var text = Plain(html);
            if (text.Length > 0) p.Inlines.Add(new Run(text));
        }

        static string Plain(string html) => WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html, "<[^>]*>", ""), @"\s+", " ")).Trim();

        void OnLinkClicked(string href)
        {
            var data = new HtmlLinkClickedEventArgs(href, new Dictionary<string, string> { { "href", href } });
            RaiseEvent(new RoutedEvenArgs<HtmlLinkClickedEventArgs>(LinkClickedEvent, this, data));
            if (!data.Handled && !string.IsNullOrEmpty(href)) Process.Start(href);
        }
    }
}
