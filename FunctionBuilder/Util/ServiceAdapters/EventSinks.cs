/*
 * Declares callback interfaces for hosting events; SmartClientHostAdapter calls the
 * user-interface, smart-client and Office sinks from its host's events, passing each call through
 * its synchronization context.
 */
using System.Collections.Generic;

namespace Talrotro.Util.ServiceAdapters
{
    public interface ISmartClientHostEventSink
    {
        void OnSmartClientHostConnected();
        void OnSmartClientHostDisconnected();
    }

    public interface IUserInterfaceHostEventSink
    {
        void OnActivateRequested(object requestCorrelator, IDictionary<string, string> args);
        void OnDeactivateRequested(IDictionary<string, string> args);
        void OnDisplayHelp(IDictionary<string, string> args);
        void OnRemoteCloseRequested(object requestCorrelator, IDictionary<string, string> args);
        /// <summary>
        /// The result answers the host: the adapter gets it with Send and returns it from the close
        /// request, and a missing sink counts as true.
        /// </summary>
        bool OnApplicationCloseRequested(object requestCorrelator, IDictionary<string, string> args);
    }

    public interface IOfficeHostEventSink
    {
        /// <summary>
        /// Receives null when the host reports a selection that is not a cell or block address.
        /// </summary>
        void OnCellChanged(ExcelAddress newCellAddress);
        void OnWorksheetActivated(string worksheetName);
        void OnWorksheetDeactivated(string worksheetName);
        void OnWorkbookBeforeClose(string workbookName);
    }

    public interface IMessageServiceEventSink
    {
        void OnInitialize(IDictionary<string, string> args);
        void OnFinalize(IDictionary<string, string> args);
        void OnOnewayMessageReceived(IDictionary<string, string> onewayMessage);
        void OnRequestMessageReceived(object requestCorrelator, IDictionary<string, string> onewayMessage);
    }
}
