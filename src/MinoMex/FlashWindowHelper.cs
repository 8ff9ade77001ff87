/*
 * Makes a window's caption and taskbar button flash a given number of times. Flash fills a Win32
 * FLASHWINFO structure and passes it to FlashWindowEx.
 */
using System;
using System.Runtime.InteropServices;

namespace VelvaZo
{
    public static class FlashWindowHelper
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        // Flash both the caption and the taskbar button.
        private const uint FLASHW_ALL = 3;

        [DllImport("user32.dll")]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        public static bool Flash(IntPtr handle, uint count)
        {
            FLASHWINFO info = new FLASHWINFO();
            // Marshal.SizeOf gives the structure's unmanaged size, which FlashWindowEx expects in
            // cbSize. dwTimeout stays zero.
            info.cbSize = (uint)Marshal.SizeOf(info);
            info.hwnd = handle;
            info.dwFlags = FLASHW_ALL;
            info.uCount = count;
            // Returns the Win32 result unchanged.
            return FlashWindowEx(ref info);
        }
    }
}
