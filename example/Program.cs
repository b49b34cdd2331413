using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using OfficeHosting;
using Talrotro.FunctionBuilder.SmartClientFunctionBuilderHost;

namespace Example
{
    /// <summary>
    /// Starts the plug-in as the Office hosting service does: an Excel (the in-memory stand-in)
    /// with a formula in the selected cell, the hosting service stand-in, the root element in a
    /// child window of the builder's top-level frame, then the host connects and asks to activate.
    /// </summary>
    public static class Program
    {
        private const string Moniker = "Excel.Example";
        private const int WS_CHILD = 0x40000000;
        private const int WS_VISIBLE = 0x10000000;
        private const int WM_SHOWWINDOW = 0x0018;

        [STAThread]
        public static void Main()
        {
            var app = new Application();
            app.Startup += (sender, e) =>
            {
                var excel = new Microsoft.Office.Interop.Excel.Application(Moniker);
                var sheet = excel.Workbooks.Add("Book1.xlsx").Sheets.Add("Sheet1");
                var cell = sheet.get_Range("B2");
                cell.Formula = "=BDP(\"IBM US Equity\",\"PX_LAST\")";
                cell.Select();

                // The window that stands for Excel: Sheet1!B2's formula, and a button that asks the
                // host to activate the builder.
                var formula = new TextBlock { Text = "Sheet1!B2: " + cell.Formula };
                var launch = new Button { Content = "Function Builder" };
                var window = new Window { Title = "Excel", Width = 700, Height = 240, Content = new StackPanel { Children = { formula, launch } } };
                window.Show();
                excel.Hwnd = new WindowInteropHelper(window).Handle.ToInt32();

                var host = new SmartClientHost(new Dictionary<string, string> { { "__reservedOfficeApplicationName__", "Microsoft Excel" } }, Moniker);
                var root = Bootstrapper.CreateRootElement(host);
                host.Connect();
                launch.Click += (s, a) => host.RequestActivate(null, new Dictionary<string, string>());

                // The builder's frame is a top-level window, as the hosting service's. When the
                // builder hides it, B2's formula is read again.
                var frame = new Window { Title = "Function Builder", Width = 500, Height = 140 };
                frame.Show();
                var frameHandle = new WindowInteropHelper(frame).Handle;
                HwndSource.FromHwnd(frameHandle).AddHook((IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
                {
                    if (msg == WM_SHOWWINDOW && wParam == IntPtr.Zero)
                    {
                        formula.Text = "Sheet1!B2: " + cell.Formula;
                    }
                    return IntPtr.Zero;
                });

                var child = new HwndSource(new HwndSourceParameters("FunctionBuilder")
                {
                    ParentWindow = frameHandle,
                    WindowStyle = WS_CHILD | WS_VISIBLE,
                });
                child.SizeToContent = SizeToContent.WidthAndHeight;
                child.RootVisual = (Visual)root;
                app.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                    new Action(() => host.RequestActivate(null, new Dictionary<string, string>())));
            };
            app.Run();
        }
    }
}
