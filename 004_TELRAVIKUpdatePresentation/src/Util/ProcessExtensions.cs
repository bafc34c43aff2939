using System;
using System.Runtime.InteropServices;

namespace TELRAVIK.Update.Presentation
{
    /// <summary>
    /// Draws the user's attention to the updater's window by flashing it on the taskbar.
    /// </summary>
    public static class ProcessExtensions
    {
        private const uint FLASHW_ALL = 3;
        private const uint FLASHW_TIMERNOFG = 12;

        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        /// <summary>
        /// Flashes caption and taskbar button count times, or until the window comes to the foreground.
        /// </summary>
        public static bool Flash(IntPtr handle, int count)
        {
            var info = new FLASHWINFO
            {
                cbSize = (uint)Marshal.SizeOf(typeof(FLASHWINFO)),
                hwnd = handle,
                dwFlags = FLASHW_ALL | FLASHW_TIMERNOFG,
                uCount = (uint)count,
                dwTimeout = 0
            };
            return FlashWindowEx(ref info);
        }
    }
}
