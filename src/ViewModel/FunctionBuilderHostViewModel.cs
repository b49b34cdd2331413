namespace Talrotro.FunctionBuilder.SmartClientFunctionBuilderHost.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Threading;
    using Talrotro.FunctionBuilder.Common.Data;
    using Talrotro.FunctionBuilder.Common.Data.Recipe;
    using Talrotro.FunctionBuilder.Common.Enumerations;
    using Talrotro.FunctionBuilder.Common.Exceptions;
    using Talrotro.FunctionBuilder.Common.Interfaces;
    using Talrotro.FunctionBuilder.Common.Parsers;
    using Talrotro.FunctionBuilder.Metadata.Data.Interfaces;
    using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
    using Talrotro.FunctionBuilder.Model.DataModel;
    using Talrotro.FunctionBuilder.Model.SimpleXmlRepresentation;
    using Talrotro.FunctionBuilder.Services.FunctionDataResolver;
    using Talrotro.FunctionBuilder.SmartClientFunctionBuilderHost.Services;
    using Talrotro.FunctionBuilder.SmartClientFunctionBuilderHost.Win32;
    using Talrotro.FunctionBuilder.UI.Enumerations;
    using Talrotro.FunctionBuilder.UI.Events;
    using Talrotro.FunctionBuilder.UI.Helpers;
    using Talrotro.FunctionBuilder.UI.Interfaces;
    using Talrotro.FunctionBuilder.UI.ViewModel;
    using Talrotro.FunctionBuilder.UI.WIndowManagement;
    using Talrotro.FunctionBuilder.UI.UserInput;
    using Talrotro.Util;
    using Talrotro.Util.Excel;
    using Talrotro.Util.ServiceAdapters;
    using Microsoft.Office.Interop.Excel;
    using Microsoft.Practices.Unity;

    /// <summary>
    /// The main view model.
    /// </summary>
    /// <seealso cref="Talrotro.FunctionBuilder.UI.ViewModel.BaseViewModel" />
    /// <seealso cref="Talrotro.FunctionBuilder.UI.Interfaces.IHost" />
    /// <seealso cref="IUserInterfaceHostEventSink" />
    /// <seealso cref="IOfficeHostEventSink" />
    /// <seealso cref="ISmartClientHostEventSink" />
    /// <seealso cref="IMessageServiceEventSink" />
    /// <seealso cref="IExcelResolver" />
    /// <seealso cref="IParameterExternalValueResolver" />
    /// <seealso cref="IDisposable" />
    public class FunctionBuilderHostViewModel : BaseViewModel, IHost, IUserInterfaceHostEventSink,
        IOfficeHostEventSink, ISmartClientHostEventSink, IMessageServiceEventSink, Interfaces.IExcelResolver, IParameterExternalValueResolver, IDisposable
    {
        #region Constants

        private const string LoggerName = "FunctionBuilderHostViewModel";
        /// <summary>
        /// Passed to ExcelCellContentList in ResolveExternalValues as the cap on how much of a
        /// referenced range is read into one parameter's external values.
        /// </summary>
        private const int MaxPermittedRangeSize = 20; // 20x20

        /// <summary>
        /// The save, abandon and activate paths combine these four parts. Each sends a pair of
        /// METERING_TAIL_KEY and a formatted tail under METERING_TAIL_VERSION. The first format
        /// slot takes the host letter, "e" for Excel or "w" for Word. The second takes a function
        /// id, "cancel" or an empty string. For example, "e" with function id SUM gives "fbe2SUM",
        /// an Excel abandon gives "fbe2cancel" and a Word activation gives "fbw2".
        /// </summary>
        private const string METERING_TAIL_VERSION = "fb2";
        private const string METERING_TAIL_KEY = "xl_func";
        private const string METERING_TAIL_FORMAT = "fb{0}2{1}";
        private const string METERING_TAIL_CANCEL = "cancel";

        public const string COMPONENT_NAME_KEY = "__reservedEntityName__";
        /// <summary>
        /// Key in the host adapter's InitializationParameters. GetHostingApp matches its value
        /// against three Office application names to decide which host branch every other method
        /// takes.
        /// </summary>
        private const string OFFICE_APP_NAME_KEY = "__reservedOfficeApplicationName__";
        private const string OFFICE_EXCEL_ADDRESS_KEY = "__reservedExcelAddress__";

        /// <summary>
        /// Keys of the string dictionary exchanged with Word. Activate reads the formula id,
        /// formula text, format, data type and the two external value lists from the activation
        /// arguments. The save and abandon paths send the id, formula, XML, format, data type,
        /// result flag and warnings flag back through SendOnewayMessage.
        /// </summary>
        private const string WORD_FORMULA_GUID_KEY = "WordFormulaGuid";
        private const string WORD_FORMULA_STRING_KEY = "WordFormulaString";
        private const string WORD_DOCUMENT_NAME = "WordDocumentName";
        private const string WORD_FORMULA_XML_KEY = "WordFormulaXml";
        private const string WORD_FUNCTION_BUILDER_RESULT_KEY = "FunctionBuilderResult";
        private const string WORD_FUNCTION_BUILDER_HAS_WARNINGS_KEY = "FunctionBuilderHasWarnings";
        private const string WORD_FORMAT_STRING_KEY = "WordFormatString";
        private const string WORD_DATATYPE_KEY = "WordDatatype";
        private const string WORD_EXTERNAL_VALUE_KEYS = "WordExternalValueKeys";
        private const string WORD_EXTERNAL_VALUE_VALUES = "WordExternalValueValues";

        #endregion

        #region Fields

        /// <summary>
        /// Captured on the thread that constructs this object. Activate and SwitchTarget call
        /// FunctionBuilderViewModel.Initialize through a synchronous Invoke on it, so the builder
        /// view model is initialized on this dispatcher's thread whichever thread raised the host
        /// event.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Lock shared by SetDragHandle, SetWidthHandle and StartWindowManagement. It keeps their
        /// parent-window lookups and manager setup from running at the same time as one another.
        /// </summary>
        private readonly object _syncObject = new object();

        /// <summary>
        /// The target cell. Activate and SwitchTarget set it from the Excel selection. The save and
        /// abandon paths read it to write and reselect the cell, and ExcelCellSelectionChanged
        /// reads it to shorten addresses. It stays null until an Excel selection has been read, and
        /// the Excel save and reselect steps are skipped while it is null.
        /// </summary>
        private ExcelAddress _excelAddress;
        private SmartClientHostAdapter _hostAdapter;

        private Microsoft.Practices.Prism.Events.SubscriptionToken _subscriptionTokenCloseFunctionBuilderEvent;
        private Microsoft.Practices.Prism.Events.SubscriptionToken _subscriptionTokenPositionAndShowFunctionBuilderEvent;

        /// <summary>
        /// Formula id taken from the Word activation arguments and echoed back in each message sent
        /// to Word on save or abandon. It is null when the arguments lacked that key.
        /// </summary>
        private string _wordGuid;
        /// <summary>
        /// Excel's main window handle, stored by GetHwndForHostApplication during Initialize and
        /// passed on to WindowManager.Initialize. It stays zero under Word.
        /// </summary>
        private IntPtr _hostingApplicationHwnd;
        /// <summary>
        /// Created by SetDragHandle and disposed in Dispose. The width manager on the next line is
        /// created by SetWidthHandle and then used by SetPreferredWindowDimensions.
        /// </summary>
        private DragManager _dragManager;
        private WidthManager _widthManager;
        private IExternalValueService _externalValueService;

        /// <summary>
        /// Backing field of Title. Its setter also pushes the text to the native window caption or
        /// announces the change through HostTitleChangedEvent.
        /// </summary>
        private string _title;

        private bool _isExcelInEditMode; // Used in Edit mode, from the File menu, while building a formula in a cell, we set this to true so that when Save is pressed the current cell will be updated, and we don't insert the formula in the "NEW CELL"
        /// <summary>
        /// Cell formula captured before the edit-mode key sequence in Activate. The later edit-mode
        /// block of the same activation writes it back into the cell.
        /// </summary>
        private string _backupCellFormulaText;

        /// <summary>
        /// Set once Dispose(true) has done its work, so later Dispose calls do nothing.
        /// </summary>
        private bool _isDisposed;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionBuilderHostViewModel" /> class.
        /// </summary>
        public FunctionBuilderHostViewModel()
        {
            // Unity fills the Dependency properties only after this constructor returns. Setting
            // Title here therefore finds HostAdapter and EventAggregator still null, and only the
            // property change notification is raised.
            _dispatcher = Dispatcher.CurrentDispatcher;
            Title = "?";
        }

        #region Properties

        /// <summary>
        /// Gets or sets the container.
        /// </summary>
        /// <value>
        /// The container.
        /// </value>
        [Microsoft.Practices.Unity.Dependency]
        public Microsoft.Practices.Unity.IUnityContainer Container { get; set; }

        /// <summary>
        /// Gets or sets the logger.
        /// </summary>
        /// <value>
        /// The logger.
        /// </value>
        [Microsoft.Practices.Unity.Dependency]
        public Talrotro.FunctionBuilder.Common.Logging.IFbLogger Logger { get; set; }

        /// <summary>
        /// Gets or sets the event aggregator.
        /// </summary>
        /// <value>
        /// The event aggregator.
        /// </value>
        [Microsoft.Practices.Unity.Dependency]
        public Microsoft.Practices.Prism.Events.IEventAggregator EventAggregator { get; set; }

        /// <summary>
        /// Sets the model metadata helper.
        /// </summary>
        /// <value>
        /// The model metadata helper.
        /// </value>
        [Microsoft.Practices.Unity.Dependency]
        public IModelMetadataHelper MetadataHelper { get; set; }

        /// <summary>
        /// Sets the parsing helper.
        /// </summary>
        /// <value>
        /// The parsing helper.
        /// </value>
        [Microsoft.Practices.Unity.Dependency]
        public IExpressionParser ExpressionParser { get; set; }

        /// <summary>
        /// Sets the expression formatter.
        /// </summary>
        /// <value>
        /// The expression formatter.
        /// </value>
        [Microsoft.Practices.Unity.Dependency]
        public IExpressionFormatter ExpressionFormatter { get; set; }

        /// <summary>
        /// Setting this property makes this object the service's ExcelResolver, so the assigned
        /// value must be an ExcelExternalValueService instance. This object's IExcelResolver work
        /// is done in ResolveCellValues.
        /// </summary>
        [Microsoft.Practices.Unity.Dependency]
        public IExternalValueService ExternalValueService
        {
            get => _externalValueService;
            set
            {
                _externalValueService = value;
                ((ExcelExternalValueService)_externalValueService).ExcelResolver = this;
            }
        }

        /// <summary>
        /// Gets or sets the SmartClientHostAdapter. Setting it reads HostingApp from the
        /// adapter's initialization parameters, so host-specific registrations can use it.
        /// </summary>
        /// <value>
        /// The host logging service message sink.
        /// </value>
        public SmartClientHostAdapter HostAdapter
        {
            get => _hostAdapter;
            set
            {
                _hostAdapter = value;
                // Each new adapter recomputes HostingApp from its InitializationParameters at
                // once. A null adapter gives HostingAppEnum.Unknown.
                HostingApp = GetHostingApp();
            }
        }

        /// <summary>
        /// Gets or sets the hwnd source of the application window.
        /// </summary>
        /// <value>
        /// The WPF window handle.
        /// </value>
        public HwndSource WpfWindowHandle { get; set; }

        /// <summary>
        /// Gets or sets the main view model.
        /// </summary>
        /// <value>
        /// The function builder view model.
        /// </value>
        public FunctionBuilderViewModel FunctionBuilderViewModel { get; set; }

        /// <summary>
        /// Gets or sets the window manager.
        /// </summary>
        /// <value>
        /// The window manager.
        /// </value>
        public WindowManager WindowManager { get; set; }

        /// <summary>
        /// Gets or sets the window handling.
        /// </summary>
        /// <value>
        /// The window handling.
        /// </value>
        public WindowHandlingEnum WindowHandling { get; set; }

        /// <summary>
        /// Gets or sets the hosting application.
        /// </summary>
        /// <value>
        /// The hosting application.
        /// </value>
        public HostingAppEnum HostingApp { get; set; }

        #endregion

        #region IHost Members
        /// <summary>
        /// Host connection is when HostingApp is fixed, the Excel window handle is read, and the
        /// close and position-and-show events are subscribed. Initialize throws when the Office
        /// application name is not recognized, and that exception is not caught here.
        /// </summary>
        public void OnSmartClientHostConnected() // IsmartClientHostEventSink
        {
            TraceLogAndDebug("SmartClientFunctionBuilderHost OnSmartClientHostConnected");
            Initialize();
        }

        public void OnSmartClientHostDisconnected() // IsmartClientHostEventSink
        {
            // Disconnection only calls FinalizeUi, which just traces. The subscriptions, managers
            // and view model stay in place until Dispose.
            TraceLogAndDebug("SmartClientFunctionBuilderHost OnSmartClientHostDisconnected");
            FinalizeUi();
        }

        /// <summary>
        /// Activation requests carry the launch arguments that Activate turns into the builder's
        /// starting token hierarchy: Excel edit mode, a formula or a recipe, or the Word formula
        /// keys.
        /// </summary>
        public void OnActivateRequested(object requestCorrelator, IDictionary<string, string> args)  // IUserInterfaceHostEventSink
        {
            TraceLogAndDebug("SmartClientFunctionBuilderHost OnActivateRequested");
            Activate(args);
        }

        /// <summary>
        /// The arguments are not read. Deactivate hides the builder in the same way for every
        /// request.
        /// </summary>
        public void OnDeactivateRequested(IDictionary<string, string> args) // IUserInterfaceHostEventSink
        {
            TraceLogAndDebug("SmartClientFunctionBuilderHost OnDeactivateRequested");
            Deactivate();
        }

        public void OnDisplayHelp(IDictionary<string, string> args)  // IUserInterfaceHostEventSink
        {
            // Don't have to do anyting because WPF Popup is open
        }

        public void OnInitialize(IDictionary<string, string> args) // IMessageServiceEventSink
        {
            // Service Only. We do not need to use it
        }

        public void OnFinalize(IDictionary<string, string> args) // IMessageServiceEventSink
        {
            // Service Only. We do not need to use it
        }

        /// <summary>
        /// Remote close requests and the CloseFunctionBuilderEvent subscription both end in Close,
        /// which marks the builder closed and hands closing to the adapter.
        /// </summary>
        public void OnRemoteCloseRequested(object requestCorrelator, IDictionary<string, string> args) // IUserInterfaceHostEventSink
        {
            TraceLogAndDebug("SmartClientFunctionBuilderHost OnRemoteCloseRequested");
            Close();
        }

        /// <summary>
        /// Returns true for every request, so Function Builder never blocks an application close.
        /// </summary>
        public bool OnApplicationCloseRequested(object requestCorrelator, IDictionary<string, string> args) // IUserInterfaceHostEventSink
        {
            TraceLogAndDebug("SmartClientFunctionBuilderHost OnApplicationCloseRequested");
            // If the request is allowed, the smart-client Hosting Service will finalize the smart-client host.This event is only raised for Microsoft Office hosting applications.
            return true;
        }

        /// <summary>
        /// Selection changes reach the builder only while IsClosed is false. Otherwise they are
        /// dropped without a trace of the address.
        /// </summary>
        public void OnCellChanged(ExcelAddress newCellAddress) // IOfficeHostEventSink
        {
            TraceLogAndDebug("SmartClientFunctionBuilderHost OnCellChanged");
            if (!IsClosed)
            {
                ExcelCellSelectionChanged(newCellAddress);
            }
        }

        public void OnWorksheetActivated(string worksheetName) // IOfficeHostEventSink
        {
        }

        public void OnWorksheetDeactivated(string worksheetName) // IOfficeHostEventSink
        {
        }

        public void OnWorkbookBeforeClose(string workbookName) // IOfficeHostEventSink
        {
        }

        public void OnOnewayMessageReceived(IDictionary<string, string> onewayMessage) // IMessageServiceEventSink
        {
        }

        public void OnRequestMessageReceived(object requestCorrelator, IDictionary<string, string> onewayMessage) // IMessageServiceEventSink
        {
        }

        /// <summary>
        /// Cleared at the end of a successful Activate or SwitchTarget, and set by Deactivate and
        /// Close. A failed activation leaves it at its previous value.
        /// </summary>
        public bool IsClosed { get; set; }

        /// <summary>
        /// Writes the finished formula to the host: Excel gets the formula text in the target cell,
        /// and Word gets a keyed message. A failure inside the Excel rental, or any other failure,
        /// becomes a SaveToTargetFailedException with a user-facing message. A
        /// FormatExpressionFailedException is rethrown as is, so the caller can tell formatting
        /// problems from host rejections.
        /// </summary>
        public void SaveFunctionToTarget(IFbTokenHierarchy tokenHierarchy) // IHost
        {
            TraceLogAndDebug("IHost SaveFunctionToTarget");
            SaveToTargetFailedException saveToTargetException = null;
            try
            {
                // Only the first function token in the hierarchy supplies the id used for metering
                // and, under Word, the field format. With no function token the id is an empty
                // string.
                IFbFunctionToken fbFunctionToken = tokenHierarchy.OfType<IFbFunctionToken>().FirstOrDefault();
                string functionId = fbFunctionToken != null ? fbFunctionToken.FunctionId : string.Empty;
                // HostingApp was fixed at connection. For PowerPoint or Unknown no case matches,
                // so nothing is saved and no exception is raised.
                switch (HostingApp)
                {
                    case HostingAppEnum.Excel:
                        {
                            TraceLogAndDebug("IHost SaveFunctionToTarget EXCEL");
                            // The selection handler that Activate registered is removed before the
                            // save selects the target cell, so OnCellChanged is not fed the
                            // selection that the save itself makes.
                            HostAdapter.UnregisterSheetSelectionChangeHandler();
                            string excelString = ExpressionFormatter.FormatAsExcelExpression(tokenHierarchy);
                            // An empty formula or a missing target cell skips both the write and
                            // the metering without an error. The edit-mode notice below still
                            // appears.
                            if (!string.IsNullOrWhiteSpace(excelString) && _excelAddress != null)
                            {
                                // Exceptions from the Excel calls are caught inside the rental
                                // callback. This flag is the only way such a failure reaches the
                                // code after the rental.
                                bool saveToTargetFailed = false;
                                GarneLix.Excel.HostExcelApp.RentExcelInstance(HostAdapter.OfficeApplicationMoniker, (app) =>
                                {
                                    try
                                    {
                                        // Only one cell is written: the stored address is resized
                                        // to one row by one column before the formula is set, and
                                        // the target cell is then selected again.
                                        ExcelAddress excelAddress = _excelAddress.Resize(1, 1);
                                        TraceLogAndDebug($"IHost SaveFunctionToTarget EXCEL _excelAddress={excelAddress} excelString={excelString}");
                                        ExcelUtil.SetFormula(app, excelAddress, excelString);
                                        SelectTargetCellInSpreadsheet(app);
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLogAndDebug($"IHostError in SaveFunctionToTarget EXCEL", ex);
                                        saveToTargetFailed = true;
                                    }
                                });
                                // Metering is sent only for a formula that Excel accepted. For
                                // example, an id the metadata knows, such as SUM, gives "fbe2SUM",
                                // and an id it does not find gives "fbe2UNK".
                                if (saveToTargetFailed)
                                {
                                    saveToTargetException = new SaveToTargetFailedException("This formula was rejected by Excel. Please fix it and try again, or hit ESCAPE to quit Function Builder.");
                                }
                                else
                                {
                                    // The metering task is not awaited, so the save goes on
                                    // without waiting for the tail to be delivered.
                                    ApiV3DataAdaptor.Metering.ToolMetering.SendMeteringTailAsync(
                                        METERING_TAIL_VERSION,
                                        new KeyValuePair<string, string>(METERING_TAIL_KEY, string.Format(CultureInfo.CurrentCulture, METERING_TAIL_FORMAT, "e", GetMeteringTailFunctionId(functionId))));
                                }
                            }

                            // In edit mode, Activate ended by pressing F2 on the edited cell, so
                            // the user is told how to finish. The message box blocks this call
                            // until it is dismissed, and it appears even when nothing was written.
                            if (_isExcelInEditMode)
                            {
                                TraceLogAndDebug($"IsEditing = true. Sending {{ESCAPE}}");
                                MessageBox.Show("To finish creating your formula, click OK to close Function Builder. Then, press Escape to update the selected cell.", "Excel is in Edit Mode");
                            }
                            break;
                        }
                    case HostingAppEnum.Word:
                        {
                            TraceLogAndDebug("IHost SaveFunctionToTarget WORD");
                            // Word gets the plain formatted text, not the Excel expression. Format
                            // and data type stay empty and 0 when there is no function token, or
                            // when the token leaves them unset.
                            string wordFormula = ExpressionFormatter.Format(tokenHierarchy);
                            string format = null;
                            FieldDataTypeEnum dataType = 0;
                            fbFunctionToken?.TryGetFieldFormatInfo(ref format, ref dataType);

                            string functionInfoXml = new FunctionInfoBuilder().BuildFunctionInfo(tokenHierarchy).GetXmlString();
                            // The warnings flag is true when the hierarchy has any errors. The
                            // result flag is still sent as True, so Word receives the formula even
                            // when it has warnings.
                            bool warnings = tokenHierarchy.Errors.Any();
                            IDictionary<string, string> dict = new Dictionary<string, string>
                            {
                                { WORD_FUNCTION_BUILDER_RESULT_KEY, bool.TrueString},
                                { WORD_FUNCTION_BUILDER_HAS_WARNINGS_KEY, warnings.ToString()},
                                { WORD_FORMULA_GUID_KEY, _wordGuid},
                                { WORD_FORMULA_STRING_KEY, wordFormula},
                                { WORD_FORMULA_XML_KEY, functionInfoXml},
                                { WORD_FORMAT_STRING_KEY, format ?? string.Empty},
                                { WORD_DATATYPE_KEY, dataType.ToString()},
                            };
                            TraceLogAndDebug($"IHost SaveFunctionToTarget WORD excelString={wordFormula}");
                            // The message echoes the formula id received at activation, which is
                            // null if the activation arguments had none.
                            HostAdapter.SendOnewayMessage(dict, true);
                            ApiV3DataAdaptor.Metering.ToolMetering.SendMeteringTailAsync(
                                METERING_TAIL_VERSION,
                                new KeyValuePair<string, string>(METERING_TAIL_KEY, string.Format(CultureInfo.CurrentCulture, METERING_TAIL_FORMAT, "w", GetMeteringTailFunctionId(functionId))));
                            break;
                        }
                }

                TraceLogAndDebug("IHost SaveFunctionToTarget COMPLETE");
            }
            catch (FormatExpressionFailedException fex)
            {
                // Formatting failures reach the caller unchanged and are not wrapped in the
                // generic message below.
                ErrorLogAndDebug("IHost Error in SaveFunctionToTarget", fex);
                throw fex; // Re-throw it for main window to process
            }
            catch (Exception ex)
            {
                ErrorLogAndDebug("IHost Error in SaveFunctionToTarget", ex);
                // Every other failure, including a null adapter or formatter, is replaced by one
                // generic save message. The original exception is only logged.
                saveToTargetException = new SaveToTargetFailedException("This formula could not be saved. Please try again, or hit ESCAPE to quit Function Builder.");
            }

            // This throw is outside the try so the general handler above cannot catch it and
            // replace its message.
            if (saveToTargetException != null)
            {
                throw saveToTargetException;
            }
        }

        /// <summary>
        /// Reports an abandoned edit. Under Excel it only reselects the target cell and meters
        /// "fbe2cancel". Under Word it sends the same keyed message as a save, with result and
        /// warnings both False, and meters "fbw2cancel". Every exception, including formatting
        /// failures, is logged and swallowed, so abandoning never throws to the caller.
        /// </summary>
        public void AbandonEditToTarget(IFbTokenHierarchy tokenHierarchy) // IHost
        {
            TraceLogAndDebug("IHost AbandonEditToTarget");
            try
            {
                switch (HostingApp)
                {
                    case HostingAppEnum.Excel:
                        {
                            TraceLogAndDebug("IHost AbandonEditToTarget EXCEL");
                            // The selection handler is removed before reselecting, as in the save
                            // path, so the reselection does not come back through OnCellChanged.
                            HostAdapter.UnregisterSheetSelectionChangeHandler();
                            if (_excelAddress != null)
                            {
                                GarneLix.Excel.HostExcelApp.RentExcelInstance(HostAdapter.OfficeApplicationMoniker, (app) =>
                                {
                                    try
                                    {
                                        TraceLogAndDebug($"IHost AbandonEditToTarget EXCEL _excelAddress={_excelAddress}");
                                        SelectTargetCellInSpreadsheet(app);
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLogAndDebug($"IHost Error in AbandonEditToTarget EXCEL", ex);
                                    }
                                });
                            }
                            ApiV3DataAdaptor.Metering.ToolMetering.SendMeteringTailAsync(
                                METERING_TAIL_VERSION,
                                new KeyValuePair<string, string>(METERING_TAIL_KEY, string.Format(CultureInfo.CurrentCulture, METERING_TAIL_FORMAT, "e", METERING_TAIL_CANCEL)));
                            break;
                        }
                    case HostingAppEnum.Word:
                        {
                            TraceLogAndDebug("IHost AbandonEditToTarget WORD");
                            // The current formula is still formatted and sent on abandon, so Word
                            // receives the builder's text together with the False result.
                            string wordFormula = ExpressionFormatter.Format(tokenHierarchy);
                            string format = null;
                            FieldDataTypeEnum dataType = 0;
                            IFbFunctionToken fbFunctionToken = tokenHierarchy.OfType<IFbFunctionToken>().FirstOrDefault();
                            fbFunctionToken?.TryGetFieldFormatInfo(ref format, ref dataType);

                            string functionInfoXml = new FunctionInfoBuilder().BuildFunctionInfo(tokenHierarchy).GetXmlString();
                            IDictionary<string, string> dict = new Dictionary<string, string>
                            {
                                { WORD_FUNCTION_BUILDER_RESULT_KEY, bool.FalseString},
                                { WORD_FUNCTION_BUILDER_HAS_WARNINGS_KEY, bool.FalseString},
                                { WORD_FORMULA_GUID_KEY, _wordGuid},
                                { WORD_FORMULA_STRING_KEY, wordFormula},
                                { WORD_FORMULA_XML_KEY, functionInfoXml},
                                { WORD_FORMAT_STRING_KEY, format ?? string.Empty},
                                { WORD_DATATYPE_KEY, dataType.ToString()},
                            };
                            HostAdapter.SendOnewayMessage(dict, true);
                            ApiV3DataAdaptor.Metering.ToolMetering.SendMeteringTailAsync(
                                METERING_TAIL_VERSION,
                                new KeyValuePair<string, string>(METERING_TAIL_KEY, string.Format(CultureInfo.CurrentCulture, METERING_TAIL_FORMAT, "w", METERING_TAIL_CANCEL)));
                            break;
                        }
                }

                TraceLogAndDebug("IHost AbandonEditToTarget COMPLETE");
            }
            catch (Exception ex)
            {
                ErrorLogAndDebug("IHost Error in AbandonEditToTarget", ex);
            }
        }

        /// <summary>
        /// Does nothing in native window handling. Otherwise it finds the element's HwndSource and
        /// that window's Win32 parent, and creates a DragManager on the parent window. A missing
        /// source or parent is thrown and caught at once, so the method only logs and leaves the
        /// previous drag manager, possibly null, in place.
        /// </summary>
        public void SetDragHandle(UIElement uiElement) // IHost
        {
            if (WindowHandling != WindowHandlingEnum.Native)
            {
                lock (_syncObject)
                {
                    try
                    {
                        TraceLogAndDebug("IHost SetDragHandle START");
                        HwndSource hwndSource = PresentationSource.FromVisual(uiElement) as HwndSource;
                        if (hwndSource == null || hwndSource.Handle == IntPtr.Zero)
                        {
                            throw new ApplicationException("IHost Can't get hwndSource in SetDragHandle");
                        }

                        IntPtr hParentWindow = Win32ApiImports.GetParent(hwndSource.Handle);
                        if (hParentWindow == IntPtr.Zero)
                        {
                            throw new ApplicationException("IHost Can't get hParentWindow in SetDragHandle");
                        }
                        _dragManager = new DragManager(hParentWindow, uiElement);
                        TraceLogAndDebug("IHost SetDragHandle DONE");
                    }
                    catch (Exception ex)
                    {
                        ErrorLogAndDebug("IHost SetDragHandle error", ex);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same parent-window lookup as SetDragHandle. The WidthManager comes from the
        /// container and is initialized with the parent window, the handle control and the view it
        /// sizes. On failure, _widthManager keeps its earlier value.
        /// </summary>
        public void SetWidthHandle(UserControl widthHandle, FrameworkElement functionBuilderView) // IHost
        {
            if (WindowHandling != WindowHandlingEnum.Native)
            {
                lock (_syncObject)
                {
                    try
                    {
                        TraceLogAndDebug("IHost SetWidthHandle START");
                        HwndSource hwndSource = PresentationSource.FromVisual(widthHandle) as HwndSource;
                        if (hwndSource == null || hwndSource.Handle == IntPtr.Zero)
                        {
                            throw new ApplicationException("IHost Can't get hwndSource in SetWidthHandle");
                        }

                        IntPtr hParentWindow = Win32ApiImports.GetParent(hwndSource.Handle);
                        if (hParentWindow == IntPtr.Zero)
                        {
                            throw new ApplicationException("IHost Can't get hParentWindow in SetWidthHandle");
                        }

                        _widthManager = Container.Resolve<WidthManager>();
                        _widthManager.Initialize(hParentWindow, widthHandle, functionBuilderView);
                        TraceLogAndDebug("IHost SetWidthHandle DONE");
                    }
                    catch (Exception ex)
                    {
                        ErrorLogAndDebug("IHost SetWidthHandle error", ex);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves WindowManager from the container and initializes it with the main view's
        /// HwndSource, the host application handle and the parent window. Activate and Deactivate
        /// treat a null WindowManager as an error outside native handling, so this must succeed
        /// first. A failure here is only logged.
        /// </summary>
        public void StartWindowManagement(UserControl mainView) // IHost
        {
            if (WindowHandling != WindowHandlingEnum.Native)
            {
                lock (_syncObject)
                {
                    try
                    {
                        TraceLogAndDebug("IHost StartWindowManagement START");
                        HwndSource hwndSource = PresentationSource.FromVisual(mainView) as HwndSource;
                        if (hwndSource == null || hwndSource.Handle == IntPtr.Zero)
                        {
                            throw new ApplicationException("IHost Can't get hwndSource in StartWindowManagement");
                        }

                        IntPtr hParentWindow = Win32ApiImports.GetParent(hwndSource.Handle);
                        if (hParentWindow == IntPtr.Zero)
                        {
                            throw new ApplicationException("IHost Can't get hParentWindow in StartWindowManagement");
                        }

                        WindowManager = Container.Resolve<WindowManager>();
                        // The host handle is the value GetHwndForHostApplication stored during
                        // Initialize, or zero if that step did not run or the host is Word.
                        WindowManager.Initialize(hwndSource, _hostingApplicationHwnd, hParentWindow, mainView);
                        TraceLogAndDebug("IHost StartWindowManagement DONE");
                    }
                    catch (Exception ex)
                    {
                        ErrorLogAndDebug("IHost StartWindowManagement error", ex);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Outside native handling this requires SetWidthHandle to have succeeded earlier, because
        /// it calls straight into _widthManager.
        /// </summary>
        public void SetPreferredWindowDimensions() // IHost
        {
            if (WindowHandling != WindowHandlingEnum.Native)
            {
                _widthManager.SetPreferredWindowWidth();
            }
        }
        /// <summary>
        /// Points the builder at the current Excel selection without a full activation. It
        /// registers the selection handler again, records the new target address and title, parses
        /// the cell formula if the cell has one, and reinitializes the builder. Unlike Activate, it
        /// reads no launch formula, recipe or defined names. Under Word it only reinitializes the
        /// builder with a null hierarchy.
        /// </summary>
        public void SwitchTarget(string target) // IHost
        {
            try
            {
                TraceLogAndDebug("IHost SwitchTarget");
                IFbTokenHierarchy tokenHierarchy = null;
                HostAdapter.RegisterSheetSelectionChangeHandler(this);

                if (HostingApp == HostingAppEnum.Excel)
                {
                    TraceLogAndDebug("IHost SwitchTarget EXCEL");
                    GarneLix.Excel.HostExcelApp.RentExcelInstance(HostAdapter.OfficeApplicationMoniker, app =>
                    {
                        Microsoft.Office.Interop.Excel.Range selectedCell = app.Selection as Microsoft.Office.Interop.Excel.Range;
                        if (selectedCell != null)
                        {
                            // With External set to true, Range.get_Address returns the reference
                            // qualified with its workbook and sheet. ExcelAddress is built from
                            // that text, and the rest of the class reads its Book, Sheet, Row and
                            // Column parts.
                            string localAddress = selectedCell.get_Address(null, null, XlReferenceStyle.xlA1, true);
                            _excelAddress = new ExcelAddress(localAddress);

                            Title = GetTitle(_excelAddress);
                            TraceLogAndDebug("IHost SwitchTarget EXCEL Title=" + Title);

                            // Only a string formula is parsed. A Formula value that is not a
                            // string yields null, and the builder is then initialized with a null
                            // hierarchy.
                            string selectedCellText = selectedCell.Formula as string;
                            if ((selectedCellText != null) && !string.IsNullOrWhiteSpace(selectedCellText))
                            {
                                TraceLogAndDebug($"IHost SwitchTarget EXCEL selectedCellText = {selectedCellText}");
                                tokenHierarchy = ExpressionParser.Parse(selectedCellText, HostingAppEnum.Excel);
                            }
                        }
                    });
                }

                // Runs synchronously on the dispatcher captured at construction, so IsClosed is
                // cleared only after the builder has been initialized.
                _dispatcher.Invoke((Action<IFbTokenHierarchy>)((th) =>
                {
                    FunctionBuilderViewModel.Initialize(th);
                }), DispatcherPriority.Normal, tokenHierarchy);

                IsClosed = false;
                TraceLogAndDebug("IHost SwitchTarget COMPLETE");
            }
            catch (Exception ex)
            {
                ErrorLogAndDebug("IHost SwitchTarget error", ex);
            }
        }


        /// <summary>
        /// With an adapter in native handling, setting the title changes the host window caption.
        /// Otherwise HostTitleChangedEvent is published with a null payload, so subscribers must
        /// read Title themselves. With neither an adapter nor an aggregator, only the property
        /// notification is raised.
        /// </summary>
        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                base.NotifyFor("Title");
                if (HostAdapter != null && WindowHandling == WindowHandlingEnum.Native)
                {
                    HostAdapter.SetWindowCaption(_title);
                }
                else if (EventAggregator != null)
                {
                    EventAggregator.GetEvent<HostTitleChangedEvent>().Publish(null);
                }
            }
        }

        #endregion

        #region IResolveLocalizationReferenceEvent

        /// <summary>
        /// Evaluates each external value's text on Excel's active worksheet and stores the result
        /// in ResolvedValue. Entries whose TextValue is null are dropped, and only the filtered
        /// entries are returned, updated in place. Under Word nothing is evaluated. On any error,
        /// the list is returned with whatever had been resolved before the failure.
        /// </summary>
        public IEnumerable<Common.Data.ExternalValue> ResolveCellValues(IEnumerable<Common.Data.ExternalValue> externalValues) // IExcelResolver
        {
            List<Common.Data.ExternalValue> evs = externalValues.Where(ev => ev.TextValue != null).ToList();
            try
            {
                if (evs.Any())
                {
                    TraceLogAndDebug("ResolveCellValues");
                    switch (HostingApp)
                    {
                        case HostingAppEnum.Excel:
                            {
                                TraceLogAndDebug("ResolveCellValues EXCEL");
                                // These null checks throw into the method's own catch. A missing
                                // adapter or moniker therefore logs an error and returns the
                                // values unresolved.
                                if (HostAdapter == null)
                                {
                                    throw new NullReferenceException("HostAdapter in NULL");
                                }

                                if (HostAdapter.OfficeApplicationMoniker == null)
                                {
                                    throw new NullReferenceException("HostAdapter.OfficeApplicationMoniker in NULL");
                                }

                                GarneLix.Excel.HostExcelApp.RentExcelInstance(HostAdapter.OfficeApplicationMoniker, (app) =>
                                {
                                    if (app != null && app.ActiveWorkbook != null && app.ActiveWorkbook.ActiveSheet != null)
                                    {
                                        Worksheet worksheet = app.ActiveWorkbook.ActiveSheet as Worksheet;
                                        if (worksheet != null)
                                        {
                                            evs.ForEach(ev => ev.ResolvedValue = ExcelUtil.Evaluate(worksheet, ev.TextValue));
                                        }
                                        else
                                        {
                                            TraceLogAndDebug($"ResolveCellValues worksheetis null");
                                        }
                                    }
                                    else
                                    {
                                        TraceLogAndDebug($"ResolveCellValues app, ActiveWorkbook, or ActiveSheet is null");
                                    }
                                });
                            }
                            break;
                        case HostingAppEnum.Word:
                            {
                                TraceLogAndDebug("ResolveCellValues WORD");
                            }
                            break;
                    }

                    TraceLogAndDebug("ResolveCellValues COMPLETE");
                }
            }
            catch (Exception ex)
            {
                ErrorLogAndDebug("Error in ResolveCellValues", ex);
            }
            return evs;
        }

        #endregion

        /// <summary>
        /// Fills each parameter's ExternalValue from the host. Under Excel, a parameter text is
        /// first reduced to its range part when the parser recognizes one. If the result is an
        /// Excel address, the cell contents, capped by MaxPermittedRangeSize, become the external
        /// values. Under Word, the text is looked up in the literal value dictionary from the
        /// container, which Activate also resolves and fills. Parameters with no match keep their
        /// earlier ExternalValue, and errors are only logged.
        /// </summary>
        public void ResolveExternalValues(IEnumerable<IParameterValueData> parameterValueDatas) // IParameterExternalResolver
        {
            try
            {
                switch (HostingApp)
                {
                    case HostingAppEnum.Excel:
                        {
                            TraceLogAndDebug($"ResolveExternalValues EXCEL");
                            string officeApplicationMoniker = HostAdapter.OfficeApplicationMoniker; // outside closure var is create read only local var
                            var excelRefAndRangeParser = Container.Resolve<IExcelRefAndRangeParser>();
                            GarneLix.Excel.HostExcelApp.RentExcelInstance(officeApplicationMoniker, (app) =>
                            {
                                try
                                {
                                    // One try covers the whole loop, so an exception for one
                                    // parameter stops the remaining ones, and those keep their
                                    // earlier values.
                                    parameterValueDatas
                                        .ToList()
                                        .ForEach(pvd =>
                                        {
                                            // check if reference is to an actual excel range
                                            if (!excelRefAndRangeParser.TryGetIsRange(pvd.StringValue, out var lookupValue))
                                            {
                                                lookupValue = pvd.StringValue;
                                            }
                                            TraceLogAndDebug($"ResolveExternalValues value in={pvd.StringValue} lookupValue=[{lookupValue}]");

                                            // Text that the parser does not accept as an address
                                            // is skipped, and its ExternalValue is left as it was.
                                            if (excelRefAndRangeParser.TryGetIsExcelAddress(lookupValue, out var lookupExcelAddress))
                                            {
                                                List<string> values = new ExcelCellContentList(app, MaxPermittedRangeSize)
                                                    .GetValues(lookupExcelAddress);
                                                // An empty read leaves the earlier ExternalValue in
                                                // place rather than clearing it.
                                                if (values.Any())
                                                {
                                                    TraceLogAndDebug($"ResolveExternalValues EXCEL address={lookupValue} values=[{string.Join(", ", values)}]");
                                                    pvd.ExternalValue = values.ToArray();
                                                }
                                                else
                                                {
                                                    TraceLogAndDebug($"ResolveExternalValues EXCEL address={lookupValue} NO VALUES");
                                                }
                                            }
                                        });
                                }
                                catch (Exception ex)
                                {
                                    ErrorLogAndDebug("ResolveExternalValues EXCEL error", ex);
                                }
                            });
                        }
                        break;
                    case HostingAppEnum.Word:
                        {
                            TraceLogAndDebug($"ResolveExternalValues WORD");
                            ILiteralValueConcurrentDictionary literalValueDictionary = Container.Resolve<ILiteralValueConcurrentDictionary>();
                            parameterValueDatas
                                .ToList()
                                .ForEach(pvd =>
                                {
                                    // The Word lookup key is the parameter text itself. A hit
                                    // becomes a one-element array.
                                    if (literalValueDictionary.TryGetValue(pvd.StringValue, out var lookupValue))
                                    {
                                        pvd.ExternalValue = new[] { lookupValue };
                                        TraceLogAndDebug($"ResolveExternalValues WORD address={pvd.StringValue} values=[{string.Join(", ", pvd.ExternalValue)}]");
                                    }
                                    else
                                    {
                                        TraceLogAndDebug($"ResolveExternalValues WORD address={pvd.StringValue} NO VALUES");
                                    }
                                });
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLogAndDebug("ResolveExternalValues error", ex);
            }
        }
        #region Private Methods

        /// <summary>
        /// Runs on host connection. It stops with an exception when the Office application is not
        /// recognized, reads the host window handle, and subscribes to the close and
        /// position-and-show events. The two tokens kept here are disposed in Dispose.
        /// </summary>
        private void Initialize()
        {
            HostingApp = GetHostingApp();
            if (HostingApp == HostingAppEnum.Unknown)
            {
                throw new ApplicationException("Failed to determine the Microsoft Office hosting app.");
            }

            // Get the Windows handle (HWND) for the host application
            GetHwndForHostApplication();

            _subscriptionTokenCloseFunctionBuilderEvent = EventAggregator.GetEvent<CloseFunctionBuilderEvent>().Subscribe((o) => { Close(); });
            _subscriptionTokenPositionAndShowFunctionBuilderEvent = EventAggregator.GetEvent<UI.Events.PositionAndShowFunctionBuilderEvent>().Subscribe((o) => { PositionAndShowFb(); });
        }

        /// <summary>
        /// Sends a user's cell selection to the builder as an ExcelCellSelectionChanged user
        /// action, shortening the address relative to the target cell. Within the target's
        /// workbook, a selection on the same sheet drops everything through the '!', and one on
        /// another sheet drops a leading bracketed book name. A different workbook, or no target
        /// yet, keeps the full text. For example, with target book Book1 and sheet Sheet1,
        /// "[Book1]Sheet1!B3" would become "B3" and "[Book1]Sheet2!B3" would become "Sheet2!B3".
        /// </summary>
        private void ExcelCellSelectionChanged(ExcelAddress excelAddress)
        {
            if (excelAddress != null)
            {
                string excelAddressString = excelAddress.ToString();

                // Book and sheet names are compared without regard to case, using the invariant
                // culture.
                if (_excelAddress != null && string.Equals(excelAddress.Book, _excelAddress.Book, StringComparison.InvariantCultureIgnoreCase))
                {
                    int prefixLength = -1;
                    if (string.Equals(excelAddress.Sheet, _excelAddress.Sheet, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // With no '!' in the text, prefixLength stays -1 and the address is sent
                        // unchanged.
                        int idx = excelAddressString.IndexOf('!');
                        if (idx >= 0)
                        {
                            prefixLength = idx + 1;
                        }
                    }
                    else
                    {
                        int idx = excelAddressString.IndexOf(']');
                        // The book prefix is removed only when the text starts with '['. Otherwise
                        // prefixLength stays -1 and the string is left whole.
                        if (excelAddressString.StartsWith(@"[") && idx > 0)
                        {
                            prefixLength = idx + 1;
                        }
                    }

                    if (prefixLength >= 0)
                    {
                        excelAddressString = excelAddressString.Substring(prefixLength);
                    }
                }

                TraceLogAndDebug($"ExcelCellSelectionChanged {excelAddressString}");
                UserActionSender.SendUserAction(EventAggregator, new UserActionData
                {
                    UserAction = UserActionEnum.ExcelCellSelectionChanged,
                    Text = excelAddressString
                });
            }
        }

        /// <summary>
        /// Maps the adapter's Office application name to the enum by exact, case-sensitive match.
        /// Any other name, a missing key or a null adapter gives Unknown. PowerPoint is recognized,
        /// but the host switches in this class have cases only for Excel and Word, so they do
        /// nothing for it.
        /// </summary>
        private HostingAppEnum GetHostingApp()
        {
            if ((HostAdapter != null) && HostAdapter.InitializationParameters.ContainsKey(OFFICE_APP_NAME_KEY))
            {
                switch (HostAdapter.InitializationParameters[OFFICE_APP_NAME_KEY])
                {
                    case "Microsoft Excel":
                        return HostingAppEnum.Excel;
                    case "Microsoft Word":
                        return HostingAppEnum.Word;
                    case "Microsoft PowerPoint":
                        return HostingAppEnum.PowerPoint;
                }
            }
            return HostingAppEnum.Unknown;
        }

        /// <summary>
        /// Gets the window handle (HWND)
        /// </summary>
        private void GetHwndForHostApplication()
        {
            // Only Excel yields a handle, read from the rented application's Hwnd. Word leaves the
            // handle unchanged. Any failure is logged, so Initialize still goes on to subscribe
            // its events.
            try
            {
                TraceLogAndDebug("GetHwndForHostApplication");
                switch (HostingApp)
                {
                    case HostingAppEnum.Excel:
                        TraceLogAndDebug("GetHwndForHostApplication EXCEL");
                        GarneLix.Excel.HostExcelApp.RentExcelInstance(HostAdapter.OfficeApplicationMoniker, app =>
                        {
                            _hostingApplicationHwnd = new System.IntPtr(app.Hwnd);
                        });
                        break;
                    case HostingAppEnum.Word:
                        TraceLogAndDebug("GetHwndForHostApplication WORD");
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLogAndDebug("GetHwndForHostApplication error", ex);
            }
        }

        /// <summary>
        /// Prepares the builder each time the host shows it. For Excel, it may first run the
        /// edit-mode key sequence. It then chooses a starting formula, loads the defined names as
        /// literal values, restores the edited cell, activates the window manager and sends
        /// metering. For Word, it reads the formula and external values from the arguments. The
        /// chosen hierarchy, or null, then goes to the builder on the dispatcher. IsClosed is
        /// cleared only when every step succeeded.
        /// </summary>
        private void Activate(IDictionary<string, string> args)
        {
            try
            {
                TraceLogAndDebug("Activate");
                IFbTokenHierarchy tokenHierarchy = null;
                // Once this handler is registered, later Excel selections reach OnCellChanged. The
                // save, abandon, Deactivate and Close paths unregister it.
                HostAdapter.RegisterSheetSelectionChangeHandler(this);

                switch (HostingApp)
                {
                    case HostingAppEnum.Excel:
                        TraceLogAndDebug("Activate EXCEL");
                        string officeApplicationMoniker = HostAdapter.OfficeApplicationMoniker;

                        // Used to indicate we're in edit mode, from the File menu, while building a formula in a cell, we set this to true so that when Save is pressed the current cell will be updated, and we don't insert the formula in the "NEW CELL"
                        string s = "";
                        string key = "__reservedExcelIsInEditMode__";
                        // Edit mode is on only when the argument's value equals the key text
                        // itself. Any other value, or no such argument, turns it off for this
                        // activation.
                        if (args.TryGetValue(key, out s))
                            _isExcelInEditMode = s.CompareTo(key) == 0;
                        else
                            _isExcelInEditMode = false;

                        // literalValueDictionary is refilled from the workbook's defined names in
                        // the main rental below.
                        ILiteralValueConcurrentDictionary literalValueDictionary = Container.Resolve<ILiteralValueConcurrentDictionary>();
                        IExcelRefAndRangeParser excelRefAndRangeParser = Container.Resolve<IExcelRefAndRangeParser>();
                        if (_isExcelInEditMode)
                        {
                            GarneLix.Excel.HostExcelApp.RentExcelInstance(officeApplicationMoniker, (app) =>
                            {
                                // Screen updating is turned off so the ENTER / reselect / F2 steps
                                // above, and the restore in the later edit-mode block, are not
                                // drawn. It is turned back on at the end of that later block,
                                // or in Activate's catch when activation fails before it.
                                app.ScreenUpdating = false;
                                // This first rental records the target cell and backs up its
                                // formula before the key sequence moves the selection.
                                Microsoft.Office.Interop.Excel.Range selectedCell = app.Selection as Microsoft.Office.Interop.Excel.Range;
                                if (selectedCell != null)
                                {
                                    string localAddress = selectedCell.get_Address(null, null, XlReferenceStyle.xlA1, true);
                                    _excelAddress = new ExcelAddress(localAddress);
                                    Title = GetTitle(_excelAddress);

                                    string selectedCellText = selectedCell.Formula as string;

                                    _backupCellFormulaText = selectedCellText; // Back up for restore in CANCEL editing

                                    // Required steps - must in this order, but will have problem with cells where upper row exists or left colum exists
                                    app.SendKeys("{ENTER}");
                                    Microsoft.Office.Interop.Excel.Worksheet worksheet = app.ActiveSheet as Microsoft.Office.Interop.Excel.Worksheet;
                                    // After ENTER is sent, the cell at RowNum + 1, ColumnNum + 1
                                    // of the stored address is selected and activated on the
                                    // active sheet, and then put into F2 editing.
                                    Microsoft.Office.Interop.Excel.Range targetCell = worksheet.Range[worksheet.Cells[_excelAddress.RowNum + 1, _excelAddress.ColumnNum + 1], worksheet.Cells[_excelAddress.RowNum + 1, _excelAddress.ColumnNum + 1]];
                                    targetCell.Select();
                                    targetCell.Activate();
                                    app.SendKeys("{F2}");
                                }
                            });
                        }

                        // Launch arguments can supply a formula and a recipe. A recipe that parses
                        // discards the launch formula, so the starting formula then comes from the
                        // selected cell and the recipe is applied to it. A recipe that fails to
                        // parse is logged, and the launch formula, if any, is kept.
                        string formulaKey = "formula";
                        string recipeKey = "recipe";
                        string launchFormulaVal = null;
                        string launchRecipeVal = null;
                        Recipe recipe = null;
                        if (args.TryGetValue(formulaKey, out launchFormulaVal))
                        {
                            Logger.GetCurrentClassLogger().Info("launchFormulaVal: {0}", launchFormulaVal);
                        }
                        if (args.TryGetValue(recipeKey, out launchRecipeVal))
                        {
                            Logger.GetCurrentClassLogger().Info("launchRecipeVal: {0}", launchRecipeVal);

                            try
                            {
                                var recipeParser = new RecipeParser();
                                recipe = recipeParser.Parse(launchRecipeVal);
                                launchFormulaVal = null; // wait until we have recipe so we can remove unsupported components
                            }
                            catch (RecipeParserException ex)
                            {
                                ErrorLogAndDebug("Activate error in RecipeParser", ex);
                            }
                        }

                        GarneLix.Excel.HostExcelApp.RentExcelInstance(officeApplicationMoniker, (app) =>
                        {
                            Microsoft.Office.Interop.Excel.Range selectedCell = app.Selection as Microsoft.Office.Interop.Excel.Range;
                            if (selectedCell != null)
                            {
                                string localAddress = selectedCell.get_Address(null, null, XlReferenceStyle.xlA1, true);
                                _excelAddress = new ExcelAddress(localAddress);
                                Title = GetTitle(_excelAddress);

                                string selectedCellText = selectedCell.Formula as string;

                                // A launch formula takes priority over the cell's formula, and a
                                // recipe is applied only on the cell-formula branch. With neither
                                // formula, tokenHierarchy stays null and null is passed to the
                                // builder.
                                if (!string.IsNullOrWhiteSpace(launchFormulaVal))
                                {
                                    TraceLogAndDebug($"Activate EXCEL launchFormulaVal = {launchFormulaVal}");
                                    tokenHierarchy = ExpressionParser.Parse(launchFormulaVal, HostingAppEnum.Excel);
                                }
                                else if (!string.IsNullOrWhiteSpace(selectedCellText))
                                {
                                    TraceLogAndDebug($"Activate EXCEL selectedCellText = {selectedCellText}");
                                    tokenHierarchy = ExpressionParser.Parse(selectedCellText, HostingAppEnum.Excel);
                                    if (recipe != null)
                                    {
                                        var modelRecipeHelper = new ModelRecipeHelper(tokenHierarchy, recipe, MetadataHelper);
                                        TraceLogAndDebug($"Activate EXCEL Applying launch recipe");
                                        modelRecipeHelper.ApplyRecipeToTokenHierarchy();
                                    }
                                }
                            }

                            // Each defined name in the application becomes a literal value keyed
                            // by its name, with a leading '=' removed. For example, a name whose
                            // Value is "=Sheet1!$A$1" is stored as "Sheet1!$A$1". Names are
                            // compared without regard to case, and the first of any duplicates
                            // wins. The result is handed to the shared literal dictionary through
                            // SetFrom.
                            Dictionary<string, string> literalValuesDictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                            foreach (Microsoft.Office.Interop.Excel.Name name in app.Names)
                            {
                                string value = name.Value;
                                if (value.StartsWith("="))
                                {
                                    value = value.Substring(1);
                                }

                                if (!literalValuesDictionary.ContainsKey(name.Name))
                                {
                                    literalValuesDictionary.Add(name.Name, value);
                                    TraceLogAndDebug($"NAME=[{name.Name}] VALUE= [{value}]");
                                }
                            }

                            literalValueDictionary.SetFrom(literalValuesDictionary);
                        });

                        if (_isExcelInEditMode)
                        {
                            // This second edit-mode rental reads the selection again after the key
                            // sequence, so the target address and title follow the cell being
                            // edited.
                            GarneLix.Excel.HostExcelApp.RentExcelInstance(officeApplicationMoniker, (app) =>
                            {
                                Microsoft.Office.Interop.Excel.Range selectedCell = app.Selection as Microsoft.Office.Interop.Excel.Range;
                                if (selectedCell != null)
                                {
                                    string localAddress = selectedCell.get_Address(null, null, XlReferenceStyle.xlA1, true);
                                    _excelAddress = new ExcelAddress(localAddress);
                                    Title = GetTitle(_excelAddress);

                                    // RESTORE ORIGINAL FORMULA IN CELL AFTER F2
                                    selectedCell.Formula = _backupCellFormulaText; // Put formula back, but keep in F2 - cancel F2 after restoring formula
                                    app.SendKeys("{F2}");
                                }
                                // Screen updating is turned back on whether or not a cell was
                                // selected.
                                app.ScreenUpdating = true;
                            });
                        }

                        // With a window manager, the window is activated and an activation tail
                        // "fbe2" with an empty id is sent. Without one, native handling skips both
                        // steps, while any other handling throws into the catch below, leaving
                        // IsClosed unchanged.
                        if (WindowManager != null)
                        {
                            WindowManager.Activate(); // Make sure FB displays, and redraws correctly

                            ApiV3DataAdaptor.Metering.ToolMetering.SendMeteringTailAsync(
                                METERING_TAIL_VERSION,
                                new KeyValuePair<string, string>(METERING_TAIL_KEY, string.Format(CultureInfo.CurrentCulture, METERING_TAIL_FORMAT, "e", string.Empty)));
                        }
                        else if (WindowHandling != WindowHandlingEnum.Native)
                        {
                            throw new ApplicationException("WindowManager not initialized when Activate was called.");
                        }
                        break;
                    case HostingAppEnum.Word:
                        TraceLogAndDebug("Activate WORD");
                        // Every argument is traced, including the formula text and the external
                        // value lists.
                        args.Keys.ToList().ForEach(k => TraceLogAndDebug($"args: [{k}] = [{args[k]}]"));

                        Title = string.Empty;

                        // Without a formula id, the Word path skips the external values and the
                        // formula, so the hierarchy stays null.
                        _wordGuid = args.ContainsKey(WORD_FORMULA_GUID_KEY) ? args[WORD_FORMULA_GUID_KEY] : null;
                        if (_wordGuid != null)
                        {
                            // External value keys and values arrive as two semicolon-separated
                            // lists. ParseExternalValues pairs them by position, and they become
                            // the literal values that ResolveExternalValues looks up under Word.
                            Dictionary<string, string> externalValuesDictionary = ParseExternalValues(args.ContainsKey(WORD_EXTERNAL_VALUE_KEYS) ? args[WORD_EXTERNAL_VALUE_KEYS] : string.Empty, args.ContainsKey(WORD_EXTERNAL_VALUE_VALUES) ? args[WORD_EXTERNAL_VALUE_VALUES] : string.Empty);
                            Container.Resolve<ILiteralValueConcurrentDictionary>().SetFrom(externalValuesDictionary);

                            string wordFormula = args.ContainsKey(WORD_FORMULA_STRING_KEY) ? args[WORD_FORMULA_STRING_KEY] : string.Empty;
                            if (!string.IsNullOrWhiteSpace(wordFormula))
                            {
                                TraceLogAndDebug($"Setup WORD wordFormula = {wordFormula}");
                                // The formula text is parsed with an '=' prefixed, so "SUM(1,2)"
                                // is parsed as "=SUM(1,2)" with the Word dialect.
                                wordFormula = "=" + wordFormula;
                                tokenHierarchy = ExpressionParser.Parse(wordFormula, HostingAppEnum.Word);

                                string format = args.ContainsKey(WORD_FORMAT_STRING_KEY) ? args[WORD_FORMAT_STRING_KEY] : string.Empty;
                                string dataTypeString = args.ContainsKey(WORD_DATATYPE_KEY) ? args[WORD_DATATYPE_KEY] : string.Empty;
                                IFbFunctionToken fbFunctionToken = tokenHierarchy.GetFirstFbFunctionToken();
                                if (!string.IsNullOrWhiteSpace(format) && fbFunctionToken != null)
                                {
                                    FieldDataTypeEnum fieldDataType;
                                    // Data type text that does not parse leaves fieldDataType at
                                    // the enum's default of 0, and that value is still applied
                                    // together with the format.
                                    Enum.TryParse(dataTypeString, true, out fieldDataType);
                                    fbFunctionToken.SetFieldFormatInfo(format, fieldDataType);
                                }
                            }
                            else
                            {
                                TraceLogAndDebug($"args does not contain the key {WORD_FORMULA_STRING_KEY} or its value is NULL or Empty or Whitespace");
                            }
                        }
                        else
                        {
                            TraceLogAndDebug($"args does not contain the key {WORD_FORMULA_GUID_KEY}");
                        }

                        if (WindowManager != null)
                        {
                            WindowManager.Activate(); // Make sure FB displays, and redraws correctly

                            ApiV3DataAdaptor.Metering.ToolMetering.SendMeteringTailAsync(
                                METERING_TAIL_VERSION,
                                new KeyValuePair<string, string>(METERING_TAIL_KEY, string.Format(CultureInfo.CurrentCulture, METERING_TAIL_FORMAT, "w", string.Empty)));
                        }
                        else if (WindowHandling != WindowHandlingEnum.Native)
                        {
                            throw new ApplicationException("WindowManager not initialized when Activate was called.");
                        }
                        break;
                }

                // Reached for both hosts. Null is passed when Word sent no formula, or when Excel
                // had neither a launch formula nor a formula in the cell.
                _dispatcher.Invoke((Action<IFbTokenHierarchy>)((th) =>
                {
                    FunctionBuilderViewModel.Initialize(th);
                }), DispatcherPriority.Normal, tokenHierarchy);

                IsClosed = false;
                TraceLogAndDebug("Activate COMPLETE");
            }
            catch (Exception ex)
            {
                ErrorLogAndDebug("Activate error", ex);
                // An edit-mode activation that failed before its restoring block still turns
                // Excel's screen updating back on. Reaching Excel may fail again here, and that
                // is only logged, as the first failure is.
                if (_isExcelInEditMode)
                {
                    try
                    {
                        GarneLix.Excel.HostExcelApp.RentExcelInstance(HostAdapter.OfficeApplicationMoniker, (app) => app.ScreenUpdating = true);
                    }
                    catch (Exception restoreEx)
                    {
                        ErrorLogAndDebug("Activate error restoring screen updating", restoreEx);
                    }
                }
            }
        }

        /// <summary>
        /// Called when the host requests that the smart-client host hide the application's UI.
        /// </summary>
        private void Deactivate()
        {
            // Hides the builder. IsClosed is set first, so cell changes that arrive during
            // teardown are ignored. Excel's selection handler is then removed and the window
            // manager is deactivated. Focus goes back to Office last, so after any earlier
            // exception focus is not handed back and the error is only logged.
            try
            {
                TraceLogAndDebug("SmartClientFunctionBuilderHost Deactivate START.");

                IsClosed = true;
                EventAggregator.GetEvent<CloseDialogEvent>().Publish(ShowDialogEnum.CloseDialog); // In case a child window like Recipe designer is open, close it
                if (HostingApp == HostingAppEnum.Excel)
                {
                    HostAdapter.UnregisterSheetSelectionChangeHandler();
                }

                if (WindowManager != null)
                {
                    WindowManager.Deactivate();
                }
                else if (WindowHandling != WindowHandlingEnum.Native)
                {
                    throw new ApplicationException("WindowManage not initialized when Deactivate was called.");
                }

                TraceLogAndDebug("SmartClientFunctionBuilderHost Deactivate DONE.");
                HostAdapter.SetOfficeFocus();
            }
            catch (Exception ex)
            {
                ErrorLogAndDebug("Deactivate error", ex);
            }
        }

        /// <summary>
        /// Closes the smart-client host by asking the host adapter to deactivate it.
        /// </summary>
        private void Close()
        {
            // Unlike Deactivate, this neither hides the window nor touches the window manager. It
            // only unregisters the Excel handler, marks the builder closed and leaves the rest to
            // the adapter.
            try
            {
                TraceLogAndDebug("SmartClientFunctionBuilderHost Close. Calling Close() on SmartClientHostAdapter.");
                if (HostingApp == HostingAppEnum.Excel)
                {
                    HostAdapter.UnregisterSheetSelectionChangeHandler();
                }

                IsClosed = true;
                HostAdapter.Deactivate(false); // This is an async Close, does not wait for Fb to close
                TraceLogAndDebug("SmartClientFunctionBuilderHost Close. DONE.");
            }
            catch (Exception ex)
            {
                ErrorLogAndDebug("Close error", ex);
            }
        }

        /// <summary>
        /// Handles PositionAndShowFunctionBuilderEvent. The window is repositioned before it is
        /// shown, so it appears in its new place. Outside native handling, it then asks the window
        /// manager for a delayed redraw, which needs StartWindowManagement to have created it.
        /// </summary>
        private void PositionAndShowFb()
        {
            try
            {
                TraceLogAndDebug("PositionAndShowFb Calling Position() and SHow() on SmartClientHostAdapter.");
                HostAdapter.Reposition();
                HostAdapter.Show();
                if (WindowHandling != WindowHandlingEnum.Native)
                {
                    WindowManager.RedrawFunctionBuilderUiDelayed();
                }
                TraceLogAndDebug("PositionAndShowFb DONE.");
            }
            catch (Exception ex)
            {
                ErrorLogAndDebug("PositionAndShowFb error", ex);
            }
        }

        /// <summary>
        /// Finalizes the user interface.
        /// </summary>
        private void FinalizeUi()
        {
            // Only traces the start and end. No state is released on disconnect.
            try
            {
                TraceLogAndDebug("SmartClientFunctionBuilderHost FinalizeUi START.");
                TraceLogAndDebug("SmartClientFunctionBuilderHost FinalizeUi DONE.");
            }
            catch (Exception ex)
            {
                ErrorLogAndDebug("FinalizeUi error", ex);
            }
        }

        /// <summary>
        /// Selects the stored target cell in Excel through a rented instance. Errors inside and
        /// outside the rental are both only logged, and under Word nothing happens.
        /// </summary>
        private void DelayedSelectInHost()
        {
            TraceLogAndDebug("SmartClientFunctionBuilderHost DelayedSelectInHost START.");
            try
            {
                if (HostingApp == HostingAppEnum.Excel)
                {
                    GarneLix.Excel.HostExcelApp.RentExcelInstance(HostAdapter.OfficeApplicationMoniker, app =>
                    {
                        try
                        {
                            SelectTargetCellInSpreadsheet(app);
                        }
                        catch (Exception ex)
                        {
                            ErrorLogAndDebug($"Error in DelayedSelectInHost EXCEL", ex);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorLogAndDebug("Error in DelayedSelectInHost", ex);
            }
            TraceLogAndDebug("SmartClientFunctionBuilderHost DelayedSelectInHost DONE.");
        }

        /// <summary>
        /// Finds the target's workbook and sheet by name and selects an A1 reference built from
        /// column then row; for example, Column "B" and Row "3" give "B3". Each missing part stops
        /// the selection without notice. Failures, such as a workbook that is no longer open, are
        /// traced and never thrown.
        /// </summary>
        private void SelectTargetCellInSpreadsheet(Microsoft.Office.Interop.Excel.Application app)
        {
            try
            {
                if (_excelAddress != null &&
               !string.IsNullOrWhiteSpace(_excelAddress.Book) &&
               app.Workbooks != null &&
               app.Workbooks.Count > 0)
                {
                    Microsoft.Office.Interop.Excel.Workbook workbook = app.Workbooks[_excelAddress.Book];
                    if (workbook != null &&
                        !string.IsNullOrWhiteSpace(_excelAddress.Sheet) &&
                        workbook.Sheets.Count > 0)
                    {
                        Microsoft.Office.Interop.Excel.Worksheet worksheet = workbook.Sheets[_excelAddress.Sheet] as Microsoft.Office.Interop.Excel.Worksheet;
                        if (worksheet != null &&
                            !string.IsNullOrWhiteSpace(_excelAddress.Row) &&
                            !string.IsNullOrWhiteSpace(_excelAddress.Column))
                        {
                            string cellReference = string.Format("{0}{1}", _excelAddress.Column, _excelAddress.Row);
                            Microsoft.Office.Interop.Excel.Range targetCell = worksheet.get_Range(cellReference);
                            if (targetCell != null)
                            {
                                TraceLogAndDebug($"Selecting range {cellReference} in spreadsheet.");
                                targetCell.Select();
                                TraceLogAndDebug($"Selected range {cellReference} in spreadsheet.");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                TraceLogAndDebug($"SelectTargetCellInSpreadsheet failed with exception {e}");
            }
        }

        /// <summary>
        /// Pairs the semicolon-separated keys and values by position, trimming each one. Empty keys
        /// are skipped, the first of duplicate keys wins, and keys compare case-sensitively. For
        /// example, keys "a; b;a" with values "1;2;3" give a=1 and b=2, and keys "a;;c" with
        /// "1;2;3" give a=1 and c=3. If either list is blank, the dictionary is empty.
        /// </summary>
        private Dictionary<string, string> ParseExternalValues(string keys, string values)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            if (!string.IsNullOrWhiteSpace(keys) && !string.IsNullOrWhiteSpace(values))
            {
                string[] keysA = keys.Split(new[] { ';' });
                string[] valuesA = values.Split(new[] { ';' });
                for (int i = 0; i < keysA.Length; i++)
                {
                    string key = keysA[i].Trim();
                    if (!string.IsNullOrEmpty(key) && !dict.ContainsKey(key))
                    {
                        dict.Add(key, valuesA[i].Trim());
                    }
                }
            }
            return dict;
        }

        #endregion

        /// <summary>
        /// Gets the metering tail function identifier.
        /// </summary>
        /// <param name="functionId">The function identifier.</param>
        /// <returns></returns>
        private string GetMeteringTailFunctionId(string functionId)
        {
            // The metadata lookup decides what is reported. An id it finds is sent as is, and
            // anything it does not find is sent as "UNK".
            string meteringFunctionId = "UNK";
            IFunctionMetadata metadata;
            if (MetadataHelper.Metadata.TryGetFunctionMetadata(functionId, out metadata, false))
            {
                meteringFunctionId = functionId;
            }
            TraceLogAndDebug($"TAIL functionId={meteringFunctionId}");
            return meteringFunctionId;
        }

        private string GetTitle(ExcelAddress excelAddress)
        {
            // The title is the target's LocalAddress, so it changes each time the target cell is
            // read again.
            return excelAddress.LocalAddress;
        }

        private void TraceLogAndDebug(string msg)
        {
            Logger.GetLogger(this).Trace(msg);
        }

        private void ErrorLogAndDebug(string msg, Exception ex)
        {
            Logger.GetLogger(this).ErrorException(msg, ex);
        }

        #region IDisposable Methods

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the two event subscriptions, the drag manager and the builder view model, then
        /// marks the object disposed so that a repeated call does nothing. Only Initialize creates
        /// the subscription tokens, so Dispose expects the host to have connected first.
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            if (isDisposing && !_isDisposed)
            {
                TraceLogAndDebug("SmartClientFunctionBuilderHost Dispose");
                _subscriptionTokenCloseFunctionBuilderEvent.Dispose();
                _subscriptionTokenCloseFunctionBuilderEvent = null;

                _subscriptionTokenPositionAndShowFunctionBuilderEvent.Dispose();
                _subscriptionTokenPositionAndShowFunctionBuilderEvent = null;

                if (_dragManager != null)
                {
                    _dragManager.Dispose();
                    _dragManager = null;
                }

                // The builder view model is disposed and cleared here, so this host owns its
                // lifetime.
                FunctionBuilderViewModel.Dispose();
                FunctionBuilderViewModel = null;

                _isDisposed = true;
            }
        }

        #endregion
    }
}
