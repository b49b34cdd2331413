// Stand-in for the Office hosting service, the host behind the cookie that the service hands to
// Bootstrapper.CreateRootElement (outside code). It holds the initialization parameters and the
// Office application's moniker, records each call the adapter makes, and raises the host's
// events when told to.
using System;
using System.Collections.Generic;

namespace OfficeHosting
{
    public class SmartClientHost
    {
        public SmartClientHost(IDictionary<string, string> initializationParameters, string officeApplicationMoniker)
        {
            InitializationParameters = initializationParameters;
            OfficeApplicationMoniker = officeApplicationMoniker;
        }

        public IDictionary<string, string> InitializationParameters { get; }
        public string OfficeApplicationMoniker { get; }

        /// <summary>Each call taken, by name, with its arguments, in order.</summary>
        public List<KeyValuePair<string, object[]>> Calls { get; } = new List<KeyValuePair<string, object[]>>();

        public event Action Connected;
        public event Action Disconnected;
        public event Action<object, IDictionary<string, string>> ActivateRequested;
        public event Action<IDictionary<string, string>> DeactivateRequested;
        public event Action<object, IDictionary<string, string>> RemoteCloseRequested;
        public event Action<string> CellChanged;

        /// <summary>Asks whether the Office application may close; true when nothing answers.</summary>
        public event Func<object, IDictionary<string, string>, bool> ApplicationCloseRequested;

        public void Connect() => Connected?.Invoke();
        public void Disconnect() => Disconnected?.Invoke();
        public void RequestActivate(object requestCorrelator, IDictionary<string, string> args) => ActivateRequested?.Invoke(requestCorrelator, args);
        public void RequestDeactivate(IDictionary<string, string> args) => DeactivateRequested?.Invoke(args);
        public void RequestRemoteClose(object requestCorrelator, IDictionary<string, string> args) => RemoteCloseRequested?.Invoke(requestCorrelator, args);
        public void ChangeCell(string address) => CellChanged?.Invoke(address);
        public bool RequestApplicationClose(object requestCorrelator, IDictionary<string, string> args) => ApplicationCloseRequested?.Invoke(requestCorrelator, args) ?? true;

        public void SendOnewayMessage(IDictionary<string, string> message, bool flag) => Record(nameof(SendOnewayMessage), message, flag);
        public void SetWindowCaption(string caption) => Record(nameof(SetWindowCaption), caption);
        /// <summary>As the service does, asks the plug-in to hide its UI.</summary>
        public void Deactivate(bool wait)
        {
            Record(nameof(Deactivate), wait);
            RequestDeactivate(new Dictionary<string, string>());
        }
        public void Reposition() => Record(nameof(Reposition));
        public void Show() => Record(nameof(Show));
        public void SetOfficeFocus() => Record(nameof(SetOfficeFocus));
        public void RegisterSheetSelectionChangeHandler() => Record(nameof(RegisterSheetSelectionChangeHandler));
        public void UnregisterSheetSelectionChangeHandler() => Record(nameof(UnregisterSheetSelectionChangeHandler));

        private void Record(string name, params object[] arguments)
        {
            lock (Calls)
            {
                Calls.Add(new KeyValuePair<string, object[]>(name, arguments));
            }
        }
    }
}
