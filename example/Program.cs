using System;
using System.Collections.Generic;
using System.Windows;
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
    /// child window of a top-level window, then the host connects and asks to activate.
    /// </summary>
    public static class Program
    {
        private const string Moniker = "Excel.Example";
        private const int WS_CHILD = 0x40000000;
        private const int WS_VISIBLE = 0x10000000;

        [STAThread]
        public static void Main()
        {
            var app = new Application();
            app.Startup += (sender, e) =>
            {
                var excel = new Microsoft.Office.Interop.Excel.Application(Moniker);
                var sheet = excel.Workbooks.Add("Book1.xlsx").Sheets.Add("Sheet1");
                sheet.get_Range("B2").Formula = "=BDP(\"IBM US Equity\",\"PX_LAST\")";
                sheet.get_Range("B2").Select();

                var window = new Window { Title = "Excel", Width = 700, Height = 240 };
                window.Show();
                var windowHandle = new WindowInteropHelper(window).Handle;

                var host = new SmartClientHost(new Dictionary<string, string> { { "__reservedOfficeApplicationName__", "Microsoft Excel" } }, Moniker);
                var root = Bootstrapper.CreateRootElement(host);
                host.Connect();

                var child = new HwndSource(new HwndSourceParameters("FunctionBuilder")
                {
                    ParentWindow = windowHandle,
                    WindowStyle = WS_CHILD | WS_VISIBLE,
                    Width = 680,
                    Height = 200,
                });
                child.RootVisual = (Visual)root;
                app.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                    new Action(() => host.RequestActivate(null, new Dictionary<string, string>())));
            };
            app.Run();
        }
    }
}
