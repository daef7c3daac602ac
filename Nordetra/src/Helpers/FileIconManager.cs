/*
 * Looks up the shell icon for a file name through SHGetFileInfo. It asks by extension with file
 * attributes, so the disk is never touched, converts the returned icon handle into a frozen WPF
 * image and frees the handle. The image is kept in a process-wide cache keyed by the lowercase
 * extension plus the requested size. Every lookup and every cache write runs under one lock on the
 * cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Nordetra.Helpers
{
    /// <summary>
    /// The shell's icon for a file name, found by its extension alone (the file need not exist),
    /// cached per extension and size.
    /// </summary>
    public static class FileIconManager
    {
        /// <summary>
        /// Keys look like ".pdf|L" or ".pdf|S"; a lookup that yields no icon is not stored, so it
        /// is tried again on the next call.
        /// </summary>
        private static readonly Dictionary<string, ImageSource> Cache = new Dictionary<string, ImageSource>();

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)] public string szTypeName;
        }

        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_LARGEICON = 0x0;
        private const uint SHGFI_SMALLICON = 0x1;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        public static ImageSource FindIconForFilename(string fileName, bool large)
        {
            var extension = Path.GetExtension(fileName ?? "");
            // A name without an extension, such as "README", is used whole, so the shell is asked
            // about "fileREADME"; a null name asks about plain "file".
            if (string.IsNullOrEmpty(extension))
                extension = fileName ?? "";
            // Lowercasing makes ".PDF" and ".pdf" share one entry, and the size suffix keeps large
            // and small icons apart.
            var cacheKey = extension.ToLowerInvariant() + (large ? "|L" : "|S");
            lock (Cache)
            {
                ImageSource image;
                if (Cache.TryGetValue(cacheKey, out image))
                    return image;

                var info = new SHFILEINFO();
                var flags = SHGFI_ICON | SHGFI_USEFILEATTRIBUTES | (large ? SHGFI_LARGEICON : SHGFI_SMALLICON);
                SHGetFileInfo("file" + extension, FILE_ATTRIBUTE_NORMAL, ref info, (uint)Marshal.SizeOf(info), flags);
                if (info.hIcon == IntPtr.Zero)
                    return null;
                try
                {
                    image = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    // Freezing makes the image read-only, so the one cached instance can be handed
                    // out to any thread.
                    image.Freeze();
                }
                finally
                {
                    // Runs even when the conversion throws, so the icon handle returned by the
                    // shell is always released.
                    DestroyIcon(info.hIcon);
                }
                Cache[cacheKey] = image;
                return image;
            }
        }
    }
}
