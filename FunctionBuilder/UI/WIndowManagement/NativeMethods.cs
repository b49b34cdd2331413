/*
 * Declares the user32 functions and Win32 constants the window managers call. DragManager starts a
 * native caption drag with ReleaseCapture and SendMessage, and WidthManager reads and resizes the
 * parent window with GetWindowRect and SetWindowPos.
 */
using System;
using System.Runtime.InteropServices;

namespace Talrotro.FunctionBuilder.UI.WIndowManagement
{
    internal static class NativeMethods
    {
        /// <summary>
        /// ShowWindow commands: hide the window, or show it at its current size and position.
        /// </summary>
        internal const int SW_HIDE = 0;
        internal const int SW_SHOW = 5;
        /// <summary>
        /// Sending a non-client left click with HTCAPTION as the hit test makes Windows run its own
        /// title-bar move loop.
        /// </summary>
        internal const int WM_NCLBUTTONDOWN = 0x00A1;
        internal const int HTCAPTION = 2;
        internal const int GWLP_HWNDPARENT = -8;
        /// <summary>
        /// SetWindowPos flags, ORed together, that keep the position, keep the Z order and skip
        /// activation.
        /// </summary>
        internal const uint SWP_NOMOVE = 0x0002;
        internal const uint SWP_NOZORDER = 0x0004;
        internal const uint SWP_NOACTIVATE = 0x0010;

        /// <summary>
        /// Sequential layout keeps the Win32 RECT field order for marshaling.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll")]
        internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        internal static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        internal static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        [DllImport("user32.dll")]
        internal static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

        /// <summary>user32 exports SetWindowLongPtrW in 64-bit processes only; 32-bit ones have SetWindowLongW.</summary>
        internal static IntPtr SetWindowLongPtr(IntPtr hWnd, int index, IntPtr newLong)
        {
            // The 32-bit branch narrows the value with ToInt32, which fits because pointers there
            // are 32 bits.
            return IntPtr.Size == 8 ? SetWindowLongPtrW(hWnd, index, newLong) : new IntPtr(SetWindowLongW(hWnd, index, newLong.ToInt32()));
        }

        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowLongPtrW(IntPtr hWnd, int index, IntPtr newLong);

        [DllImport("user32.dll")]
        private static extern int SetWindowLongW(IntPtr hWnd, int index, int newLong);
    }
}
