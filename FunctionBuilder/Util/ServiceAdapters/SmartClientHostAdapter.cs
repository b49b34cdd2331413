using System;
using System.Collections.Generic;
using System.Threading;
using OfficeHosting;

namespace Talrotro.Util.ServiceAdapters
{
    /// <summary>
    /// Joins the Office hosting service behind the cookie to the plug-in: calls go to the host,
    /// and the host's events reach the sinks through the synchronization context captured at
    /// creation (with Send when synchronous, else Post; directly when there is none). A cell
    /// change that is not a cell or block address (a whole column or row, several areas) reaches
    /// the sink as null.
    /// </summary>
    public class SmartClientHostAdapter
    {
        private readonly SmartClientHost _host;
        private readonly SynchronizationContext _synchronizationContext;
        private readonly bool _synchronous;

        private IUserInterfaceHostEventSink _userInterfaceSink;
        private ISmartClientHostEventSink _smartClientSink;
        private IMessageServiceEventSink _messageServiceSink;
        private IOfficeHostEventSink _officeSink;

        public SmartClientHostAdapter(object cookie, SynchronizationContext synchronizationContext, bool synchronous)
        {
            _host = cookie as SmartClientHost ?? throw new ArgumentException("The cookie is not a smart-client host.", nameof(cookie));
            _synchronizationContext = synchronizationContext;
            _synchronous = synchronous;

            _host.Connected += () => Dispatch(() => _smartClientSink?.OnSmartClientHostConnected());
            _host.Disconnected += () => Dispatch(() => _smartClientSink?.OnSmartClientHostDisconnected());
            _host.ActivateRequested += (correlator, args) => Dispatch(() => _userInterfaceSink?.OnActivateRequested(correlator, args));
            _host.DeactivateRequested += args => Dispatch(() => _userInterfaceSink?.OnDeactivateRequested(args));
            _host.RemoteCloseRequested += (correlator, args) => Dispatch(() => _userInterfaceSink?.OnRemoteCloseRequested(correlator, args));
            _host.CellChanged += address => Dispatch(() => _officeSink?.OnCellChanged(ExcelAddress.IsAddressFormatValid(address) ? new ExcelAddress(address) : null));
            _host.ApplicationCloseRequested += (correlator, args) =>
            {
                bool mayClose = true;
                Dispatch(() => mayClose = _userInterfaceSink?.OnApplicationCloseRequested(correlator, args) ?? true, true);
                return mayClose;
            };
        }

        public IDictionary<string, string> InitializationParameters => _host.InitializationParameters;

        public string OfficeApplicationMoniker => _host.OfficeApplicationMoniker;

        public void SetEventSinks(IUserInterfaceHostEventSink userInterfaceSink, ISmartClientHostEventSink smartClientSink, IMessageServiceEventSink messageServiceSink)
        {
            _userInterfaceSink = userInterfaceSink;
            _smartClientSink = smartClientSink;
            _messageServiceSink = messageServiceSink;
        }

        /// <summary>Cell changes reach the sink until the handler is unregistered.</summary>
        public void RegisterSheetSelectionChangeHandler(IOfficeHostEventSink officeSink)
        {
            _officeSink = officeSink;
            _host.RegisterSheetSelectionChangeHandler();
        }

        public void UnregisterSheetSelectionChangeHandler()
        {
            _officeSink = null;
            _host.UnregisterSheetSelectionChangeHandler();
        }

        public void SendOnewayMessage(IDictionary<string, string> message, bool flag) => _host.SendOnewayMessage(message, flag);

        public void SetWindowCaption(string caption) => _host.SetWindowCaption(caption);

        public void Deactivate(bool wait) => _host.Deactivate(wait);

        public void Reposition() => _host.Reposition();

        public void Show() => _host.Show();

        public void SetOfficeFocus() => _host.SetOfficeFocus();

        /// <summary>A question that the host waits on for its answer is always sent.</summary>
        private void Dispatch(Action action, bool answerAwaited = false)
        {
            if (_synchronizationContext == null)
            {
                action();
            }
            else if (_synchronous || answerAwaited)
            {
                _synchronizationContext.Send(_ => action(), null);
            }
            else
            {
                _synchronizationContext.Post(_ => action(), null);
            }
        }
    }
}
