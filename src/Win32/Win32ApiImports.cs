/*
 * Imports user32's GetParent, which gives the handle of a window's parent or owner window.
 */
using System;
using System.Runtime.InteropServices;

namespace Talrotro.FunctionBuilder.SmartClientFunctionBuilderHost.Win32
{
    internal static class Win32ApiImports
    {
        [DllImport("user32.dll")]
        internal static extern IntPtr GetParent(IntPtr hWnd);
    }
}
