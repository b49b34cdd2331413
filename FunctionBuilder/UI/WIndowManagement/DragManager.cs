using System;
using System.Windows;
using System.Windows.Input;

namespace Talrotro.FunctionBuilder.UI.WIndowManagement
{
    /// <summary>Moves the parent window while the handle is dragged with the left button.</summary>
    public class DragManager : IDisposable
    {
        private readonly IntPtr _parentWindow;
        private UIElement _handle;

        public DragManager(IntPtr parentWindow, UIElement handle)
        {
            _parentWindow = parentWindow;
            _handle = handle;
            _handle.MouseLeftButtonDown += OnMouseLeftButtonDown;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The window's caption drag is started on the parent, so Windows moves it.
            NativeMethods.ReleaseCapture();
            NativeMethods.SendMessage(_parentWindow, NativeMethods.WM_NCLBUTTONDOWN, new IntPtr(NativeMethods.HTCAPTION), IntPtr.Zero);
        }

        public void Dispose()
        {
            if (_handle != null)
            {
                _handle.MouseLeftButtonDown -= OnMouseLeftButtonDown;
                _handle = null;
            }
        }
    }
}
