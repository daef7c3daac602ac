// Stand-in for NHotkey.Wpf.HotkeyManager (NHotkey.Wpf): registers named system-wide hot keys with the Windows
// RegisterHotKey call on a message-only window and calls the handler when WM_HOTKEY arrives.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;

namespace NHotkey.Wpf
{
    public class HotkeyManager
    {
        const int WmHotkey = 0x0312;
        const int ErrorHotkeyAlreadyRegistered = 1409;

        static readonly Lazy<HotkeyManager> _current = new Lazy<HotkeyManager>(() => new HotkeyManager());

        readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        readonly Dictionary<int, KeyValuePair<string, EventHandler<HotkeyEventArgs>>> _handlers = new Dictionary<int, KeyValuePair<string, EventHandler<HotkeyEventArgs>>>();
        readonly HwndSource _source;
        int _nextId = 1;

        HotkeyManager()
        {
            _source = new HwndSource(new HwndSourceParameters("NHotkey") { ParentWindow = new IntPtr(-3) });
            _source.AddHook(Hook);
        }

        public static HotkeyManager Current => _current.Value;

        public void AddOrReplace(string name, Key key, ModifierKeys modifiers, EventHandler<HotkeyEventArgs> handler)
        {
            Remove(name);
            int id = _nextId++;
            uint vk = (uint)KeyInterop.VirtualKeyFromKey(key);
            if (!RegisterHotKey(_source.Handle, id, (uint)modifiers, vk))
            {
                int error = Marshal.GetLastWin32Error();
                if (error == ErrorHotkeyAlreadyRegistered) throw new HotkeyAlreadyRegisteredException(name, new Win32Exception(error));
                throw new Win32Exception(error);
            }
            _ids[name] = id;
            _handlers[id] = new KeyValuePair<string, EventHandler<HotkeyEventArgs>>(name, handler);
        }

        public void Remove(string name)
        {
            if (!_ids.TryGetValue(name, out var id)) return;
            UnregisterHotKey(_source.Handle, id);
            _ids.Remove(name);
            _handlers.Remove(id);
        }

        IntPtr Hook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WmHotkey && _handlers.TryGetValue(wParam.ToInt32(), out var h))
            {
                var e = new HotkeyEventArgs(h.Key);
                h.Value?.Invoke(this, e);
                handled = e.Handled;
            }
            return IntPtr.Zero;
        }

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool UnregisterHotKey(IntPtr hWnd, int id);
    }
}
