using System;

namespace TelviVia.Alert
{
    // FLASHWINFOを定義
    public struct FLASHWINFO
    {
        /// <summary>
        /// Must hold the size in bytes of this structure before it is passed to the Win32 flash
        /// call.
        /// </summary>
        public uint cbSize;

        // __in  HWND hwnd;
        // 点滅するウィンドウハンドルね
        public IntPtr hwnd;

        // __in  DWORD dwFlags;
        // 点滅条件指定だお
        public uint dwFlags;

        // __in  UINT uCount;
        // 点滅回数の指定なんだお
        public uint uCount;

        // __in  DWORD dwTimeout;
        // タイムアウトの指定なんだお
        public uint dwTimeout;
    }
}
