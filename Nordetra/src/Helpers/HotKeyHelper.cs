/*
 * Turns the per-user hot-key registry values into HotKey objects for the quick-find and search
 * shortcuts. A HotKey combines its three modifier flags into WPF ModifierKeys and renders itself
 * as display text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Nordetra.Helpers
{
    /// <summary>
    /// A global hot key as ElevatedNordetra stores it: the X-Ctrl, X-Alt, X-Shift flags (1/0) and
    /// X-Key (the WPF Key as an integer).
    /// </summary>
    public class HotKey
    {
        public bool Ctrl { get; set; }
        public bool Alt { get; set; }
        public bool Shift { get; set; }
        public Key Key { get; set; }

        /// <summary>
        /// The flags are ORed together, so Ctrl and Shift give Control | Shift, and no flag set
        /// gives ModifierKeys.None.
        /// </summary>
        public ModifierKeys ModifierKeys =>
            (Ctrl ? ModifierKeys.Control : ModifierKeys.None)
            | (Alt ? ModifierKeys.Alt : ModifierKeys.None)
            | (Shift ? ModifierKeys.Shift : ModifierKeys.None);

        public override string ToString()
        {
            var parts = new List<string>();
            if (Ctrl) parts.Add("Ctrl");
            if (Alt) parts.Add("Alt");
            if (Shift) parts.Add("Shift");
            parts.Add(Key.ToString());
            // Modifiers come in the fixed order Ctrl, Alt, Shift before the key, so Ctrl+Shift+F
            // reads "Ctrl + Shift + F".
            return string.Join(" + ", parts);
        }
    }

    public static class HotKeyHelper
    {
        public static HotKey GetQuickFindHotKey()
        {
            return ToHotKey(RegistryHelper.GetQuickFindRegistrySubKeys(), "QuickFindHotKey");
        }

        public static HotKey GetSearchHotKey()
        {
            return ToHotKey(RegistryHelper.GetSearchRegistrySubKeys(), "SearchHotKey");
        }

        /// <summary>Null when the key is not stored or is Key.None.</summary>
        private static HotKey ToHotKey(Dictionary<string, object> values, string name)
        {
            object key;
            // Values are read under names such as "QuickFindHotKey-Key"; a stored value that is
            // not a number makes Convert.ToInt32 throw instead of giving null.
            if (!values.TryGetValue(name + "-Key", out key) || Convert.ToInt32(key) == (int)Key.None)
                return null;
            // A missing flag, or any value other than 1, counts as off.
            Func<string, bool> flag = suffix =>
                values.TryGetValue(name + "-" + suffix, out var v) && Convert.ToInt32(v) == 1;
            return new HotKey
            {
                Ctrl = flag("Ctrl"),
                Alt = flag("Alt"),
                Shift = flag("Shift"),
                Key = (Key)Convert.ToInt32(key)
            };
        }
    }
}
