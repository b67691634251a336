/*
 * P/Invoke for dragging a borderless window: after ReleaseCapture, sending WM_NCLBUTTONDOWN with
 * HT_CAPTION lets Windows move it like a title-bar drag.
 */
using System;
using System.Runtime.InteropServices;

namespace Lanvevo.AntiMalware.Shared.Utils
{
    public static class Win32
    {
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HT_CAPTION = 0x2;

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);
    }
}
