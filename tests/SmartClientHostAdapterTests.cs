using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OfficeHosting;
using Talrotro.Util;
using Talrotro.Util.ServiceAdapters;
using Xunit;

public class SmartClientHostAdapterTests
{
    /// <summary>Runs what is sent or posted at once, counting each.</summary>
    private class CountingContext : SynchronizationContext
    {
        public int Sent;
        public int Posted;

        public override void Send(SendOrPostCallback d, object state) { Sent++; d(state); }
        public override void Post(SendOrPostCallback d, object state) { Posted++; d(state); }
    }

    private class Sinks : IUserInterfaceHostEventSink, ISmartClientHostEventSink, IMessageServiceEventSink, IOfficeHostEventSink
    {
        public List<string> Events { get; } = new List<string>();
        /// <summary>
        /// The answer OnApplicationCloseRequested gives, false until a test sets it.
        /// </summary>
        public bool MayClose;

        public void OnSmartClientHostConnected() => Events.Add("connected");
        public void OnSmartClientHostDisconnected() => Events.Add("disconnected");
        public void OnActivateRequested(object requestCorrelator, IDictionary<string, string> args) => Events.Add("activate " + requestCorrelator + " " + args["formula"]);
        public void OnDeactivateRequested(IDictionary<string, string> args) => Events.Add("deactivate");
        public void OnDisplayHelp(IDictionary<string, string> args) => Events.Add("help");
        public void OnRemoteCloseRequested(object requestCorrelator, IDictionary<string, string> args) => Events.Add("close " + requestCorrelator);
        public bool OnApplicationCloseRequested(object requestCorrelator, IDictionary<string, string> args) => MayClose;
        public void OnInitialize(IDictionary<string, string> args) => Events.Add("initialize");
        public void OnFinalize(IDictionary<string, string> args) => Events.Add("finalize");
        public void OnOnewayMessageReceived(IDictionary<string, string> onewayMessage) => Events.Add("message");
        public void OnRequestMessageReceived(object requestCorrelator, IDictionary<string, string> onewayMessage) => Events.Add("request");
        public void OnCellChanged(ExcelAddress newCellAddress) => Events.Add("cell " + (newCellAddress?.ToString() ?? "null"));
        public void OnWorksheetActivated(string worksheetName) => Events.Add("sheet activated");
        public void OnWorksheetDeactivated(string worksheetName) => Events.Add("sheet deactivated");
        public void OnWorkbookBeforeClose(string workbookName) => Events.Add("book closing");
    }

    /// <summary>
    /// The adapter is expected to expose these initialization parameters and this moniker as its
    /// own.
    /// </summary>
    private readonly SmartClientHost _host = new SmartClientHost(new Dictionary<string, string> { { "__reservedOfficeApplicationName__", "Microsoft Excel" } }, "Excel.Adapter");
    private readonly CountingContext _context = new CountingContext();
    private readonly Sinks _sinks = new Sinks();

    [Fact]
    public void HostEventsReachTheirSinksThroughTheCapturedContext()
    {
        var adapter = new SmartClientHostAdapter(_host, _context, true);
        adapter.SetEventSinks(_sinks, _sinks, _sinks);

        _host.Connect();
        _host.RequestActivate(7, new Dictionary<string, string> { { "formula", "=BDP()" } });
        _host.RequestDeactivate(new Dictionary<string, string>());
        _host.RequestRemoteClose(8, new Dictionary<string, string>());
        _host.Disconnect();

        // Each callback arrives in the order the host raised its event, with the correlator and
        // arguments passed through; five events give five Sends and no Posts.
        Assert.Equal(new[] { "connected", "activate 7 =BDP()", "deactivate", "close 8", "disconnected" }, _sinks.Events);
        Assert.Equal(5, _context.Sent);
        Assert.Equal(0, _context.Posted);
    }

    [Fact]
    public void CellChangesArriveOnlyWhileTheSelectionHandlerIsOn()
    {
        var adapter = new SmartClientHostAdapter(_host, _context, false);

        // A change raised before the handler is registered reaches no sink, a whole-column address
        // reaches the sink as a null ExcelAddress, and the cell address loses its dollar signs.
        _host.ChangeCell("[Book1.xlsx]Sheet1!$A$1");
        adapter.RegisterSheetSelectionChangeHandler(_sinks);
        _host.ChangeCell("[Book1.xlsx]Sheet1!$B$2");
        _host.ChangeCell("[Book1.xlsx]Sheet1!$C:$C");
        adapter.UnregisterSheetSelectionChangeHandler();
        _host.ChangeCell("[Book1.xlsx]Sheet1!$C$3");

        Assert.Equal(new[] { "cell [Book1.xlsx]Sheet1!B2", "cell null" }, _sinks.Events);
        // All four changes go through Post, including the two raised before registration and after
        // unregistration that never reach the sink.
        Assert.Equal(4, _context.Posted);
    }

    [Fact]
    public void TheHostsDeactivateHidesThePlugInAndApplicationCloseGetsTheSinksAnswer()
    {
        var adapter = new SmartClientHostAdapter(_host, _context, false);
        adapter.SetEventSinks(_sinks, _sinks, _sinks);

        adapter.Deactivate(false);

        Assert.Equal(new[] { "deactivate" }, _sinks.Events);
        Assert.False(_host.RequestApplicationClose(9, new Dictionary<string, string>()));
        _sinks.MayClose = true;
        Assert.True(_host.RequestApplicationClose(9, new Dictionary<string, string>()));
        Assert.Equal(2, _context.Sent);
    }

    [Fact]
    public void CallsReachTheHostWithTheirArguments()
    {
        // With a null context, these calls are still expected to reach the host.
        var adapter = new SmartClientHostAdapter(_host, null, true);
        var message = new Dictionary<string, string> { { "FunctionBuilderResult", "True" } };

        adapter.RegisterSheetSelectionChangeHandler(_sinks);
        adapter.SendOnewayMessage(message, true);
        adapter.SetWindowCaption("B2");
        adapter.Reposition();
        adapter.Show();
        adapter.Deactivate(false);
        adapter.SetOfficeFocus();
        adapter.UnregisterSheetSelectionChangeHandler();

        Assert.Equal("Microsoft Excel", adapter.InitializationParameters["__reservedOfficeApplicationName__"]);
        Assert.Equal("Excel.Adapter", adapter.OfficeApplicationMoniker);
        // Each adapter call is expected to become one host call, in the order made.
        Assert.Equal(new[] { "RegisterSheetSelectionChangeHandler", "SendOnewayMessage", "SetWindowCaption", "Reposition", "Show", "Deactivate", "SetOfficeFocus", "UnregisterSheetSelectionChangeHandler" },
            _host.Calls.Select(c => c.Key));
        // Indexes follow that order: 1 is the message with its flag, 2 the caption and 5 the wait
        // flag of Deactivate.
        Assert.Equal(new object[] { message, true }, _host.Calls[1].Value);
        Assert.Equal(new object[] { "B2" }, _host.Calls[2].Value);
        Assert.Equal(new object[] { false }, _host.Calls[5].Value);
    }
}
