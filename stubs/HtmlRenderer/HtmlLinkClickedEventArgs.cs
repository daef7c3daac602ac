// Stand-in for TheArtOfDev.HtmlRenderer.Core.Entities.HtmlLinkClickedEventArgs (HtmlRenderer): the clicked link.
using System;
using System.Collections.Generic;

namespace TheArtOfDev.HtmlRenderer.Core.Entities
{
    public sealed class HtmlLinkClickedEventArgs : EventArgs
    {
        public HtmlLinkClickedEventArgs(string link, Dictionary<string, string> attributes)
        {
            Link = link;
            Attributes = attributes;
        }

        public string Link { get; }
        public Dictionary<string, string> Attributes { get; }
        /// <summary>Set by a handler to stop the default action (opening the link).</summary>
        public bool Handled { get; set; }
    }
}
