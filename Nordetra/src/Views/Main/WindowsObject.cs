/*
 * Plain data holder with a name, name path, object kind and selected node path.
 */
using System;

namespace Nordetra.Views.Main
{
    public class WindowsObject
    {
        public String Name { get; set; }
        public String NamePath { get; set; }
        public String ObjectKind { get; set; }
        public String SelectedNodePath { get; set; }
    }
}
