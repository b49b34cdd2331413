/*
 * Sizes the native parent window to the builder's view. Initialize stores the handle and the
 * elements, and SetPreferredWindowWidth reads them, so it must run after Initialize.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Talrotro.FunctionBuilder.UI.WIndowManagement
{
    /// <summary>Sizes the parent window to the width the builder's view wants.</summary>
    public class WidthManager
    {
        private IntPtr _parentWindow;
        private UserControl _widthHandle;
        private FrameworkElement _functionBuilderView;

        public void Initialize(IntPtr parentWindow, UserControl widthHandle, FrameworkElement functionBuilderView)
        {
            _parentWindow = parentWindow;
            _widthHandle = widthHandle;
            _functionBuilderView = functionBuilderView;
        }

        public void SetPreferredWindowWidth()
        {
            // Measuring with unbounded room gives the view's natural width in device-independent
            // units.
            _functionBuilderView.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            double dpiScale = VisualTreeHelper.GetDpi(_widthHandle).DpiScaleX;
            NativeMethods.GetWindowRect(_parentWindow, out var rect);
            // The width is scaled to physical pixels and rounded up: 401.2 units at 150% give
            // ceiling(601.8) = 602.
            int width = (int)Math.Ceiling(_functionBuilderView.DesiredSize.Width * dpiScale);
            // The height stays as it is now, and the flags make the 0, 0 position ignored and
            // leave Z order and activation alone.
            NativeMethods.SetWindowPos(_parentWindow, IntPtr.Zero, 0, 0, width, rect.Bottom - rect.Top,
                NativeMethods.SWP_NOMOVE | NativeMethods.SWP_NOZORDER | NativeMethods.SWP_NOACTIVATE);
        }
    }
}
