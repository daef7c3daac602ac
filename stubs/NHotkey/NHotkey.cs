// Stand-in for NHotkey (NHotkey): what a hot-key handler receives, and the error for a combination taken elsewhere.
using System;

namespace NHotkey
{
    public class HotkeyEventArgs : EventArgs
    {
        public HotkeyEventArgs(string name) { Name = name; }
        public string Name { get; }
        public bool Handled { get; set; }
    }

    public class HotkeyAlreadyRegisteredException : Exception
    {
        public HotkeyAlreadyRegisteredException(string name, Exception inner)
            : base("The hot key " + name + " is already registered by another program.", inner) { Name = name; }
        public string Name { get; }
    }
}
