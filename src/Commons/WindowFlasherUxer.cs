/*
 * Flashes a window's caption and taskbar button through the Win32 FlashWindowEx call until the
 * user brings the window to the front.
 */
using System;
using System.Runtime.InteropServices;
using TelviVia.Alert;

namespace TelviVia.Commons
{
    /// <summary>
    /// ウィンドウ（タスクバー）の点滅
    /// </summary>
    public static class WindowFlasherUxer
    {
        // キャプションとタスクバーを点滅
        private const uint FLASHW_ALL = 3;
        // フォアグラウンドになるまで点滅
        private const uint FLASHW_TIMERNOFG = 12;

        [DllImport("user32.dll")]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        /// <summary>
        /// ウィンドウをフォアグラウンドになるまで点滅させる。
        /// </summary>
        public static bool Flash(IntPtr hwnd)
        {
            // cbSize must hold the structure size for the call. uCount sets no practical limit
            // because FLASHW_TIMERNOFG keeps flashing until the window is in front, and a zero
            // dwTimeout uses the default cursor blink rate.
            var info = new FLASHWINFO
            {
                cbSize = (uint)Marshal.SizeOf(typeof(FLASHWINFO)),
                hwnd = hwnd,
                dwFlags = FLASHW_ALL | FLASHW_TIMERNOFG,
                uCount = uint.MaxValue,
                dwTimeout = 0
            };
            // FlashWindowEx reports whether the window was active before the call, not whether
            // flashing started.
            return FlashWindowEx(ref info);
        }
    }
}
