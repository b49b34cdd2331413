using System;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Talrotro.FunctionBuilder.UI.WIndowManagement
{
    /// <summary>Shows, hides and redraws the window that hosts the builder's view.</summary>
    public class WindowManager
    {
        private IntPtr _parentWindow;
        private UserControl _mainView;

        /// <summary>The parent window becomes owned by the hosting application's window, so it stays above it.</summary>
        public void Initialize(HwndSource hwndSource, IntPtr hostingApplicationHwnd, IntPtr parentWindow, UserControl mainView)
        {
            _parentWindow = parentWindow;
            _mainView = mainView;
            if (hostingApplicationHwnd != IntPtr.Zero)
            {
                NativeMethods.SetWindowLongPtr(parentWindow, NativeMethods.GWLP_HWNDPARENT, hostingApplicationHwnd);
            }
        }

        /// <summary>Shows the window and brings it forward.</summary>
        public void Activate()
        {
            NativeMethods.ShowWindow(_parentWindow, NativeMethods.SW_SHOW);
            NativeMethods.SetForegroundWindow(_parentWindow);
            RedrawFunctionBuilderUiDelayed();
        }

        public void Deactivate()
        {
            NativeMethods.ShowWindow(_parentWindow, NativeMethods.SW_HIDE);
        }

        /// <summary>Redraws the view once the dispatcher has shown the window.</summary>
        public void RedrawFunctionBuilderUiDelayed()
        {
            _mainView.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                _mainView.InvalidateVisual();
                _mainView.UpdateLayout();
            }));
        }
    }
}
