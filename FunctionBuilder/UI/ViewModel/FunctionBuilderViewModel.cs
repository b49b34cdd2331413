using System;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Events;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Exceptions;
using Talrotro.FunctionBuilder.Common.Interfaces;
using Talrotro.FunctionBuilder.Common.Parsers;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Enumerations;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.FunctionBuilder.UI.UserInput;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    /// <summary>
    /// The builder: it holds the formula being built, hands its view to the host's window
    /// management once loaded, saves (Enter) or cancels (Escape) through the host, and takes the
    /// references of cells picked in Excel.
    /// </summary>
    public class FunctionBuilderViewModel : BaseViewModel, IDisposable
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IHost _host;
        private readonly IExpressionParser _expressionParser;
        private readonly IExpressionFormatter _expressionFormatter;
        private SubscriptionToken _uiIsLoadedToken;
        private SubscriptionToken _userActionToken;
        private string _formulaText = string.Empty;
        private string _errorText;

        public FunctionBuilderViewModel(IEventAggregator eventAggregator, IHost host, IExpressionParser expressionParser, IExpressionFormatter expressionFormatter)
        {
            _eventAggregator = eventAggregator;
            _host = host;
            _expressionParser = expressionParser;
            _expressionFormatter = expressionFormatter;
            _uiIsLoadedToken = eventAggregator.GetEvent<UiIsLoadedEvent>().Subscribe(OnUiIsLoaded);
            _userActionToken = eventAggregator.GetEvent<UserActionEvent>().Subscribe(OnUserAction);
        }

        /// <summary>A cell picked in Excel, as a reference for the view to put into the formula.</summary>
        public event Action<string> ExcelReferencePicked;

        public IFbTokenHierarchy TokenHierarchy { get; private set; }

        public string FormulaText
        {
            get => _formulaText;
            set
            {
                _formulaText = value ?? string.Empty;
                NotifyFor(nameof(FormulaText));
            }
        }

        /// <summary>Why the host rejected the last save; null when there is nothing to show.</summary>
        public string ErrorText
        {
            get => _errorText;
            private set
            {
                _errorText = value;
                NotifyFor(nameof(ErrorText));
            }
        }

        /// <summary>
        /// Starts building the formula; null (a blank cell, a Word field without a GUID) starts an
        /// empty one. The window is sized to the new formula, then positioned and shown.
        /// </summary>
        public void Initialize(IFbTokenHierarchy tokenHierarchy)
        {
            TokenHierarchy = tokenHierarchy ?? _expressionParser.Parse(string.Empty, HostingAppEnum.Unknown);
            FormulaText = _expressionFormatter.Format(TokenHierarchy);
            ErrorText = null;
            NotifyFor(nameof(TokenHierarchy));
            _host.SetPreferredWindowDimensions();
            _eventAggregator.GetEvent<PositionAndShowFunctionBuilderEvent>().Publish(null);
        }

        /// <summary>The host writes the formula and the builder closes; a formula the host rejects stays, with the reason shown.</summary>
        public void Save()
        {
            try
            {
                _host.SaveFunctionToTarget(ParseFormulaText());
            }
            catch (Exception ex) when (ex is FormatExpressionFailedException || ex is SaveToTargetFailedException)
            {
                ErrorText = ex.Message;
                return;
            }
            _eventAggregator.GetEvent<CloseFunctionBuilderEvent>().Publish(null);
        }

        public void Cancel()
        {
            _host.AbandonEditToTarget(ParseFormulaText());
            _eventAggregator.GetEvent<CloseFunctionBuilderEvent>().Publish(null);
        }

        /// <summary>The text as a formula of the same host, keeping the field format info that Word gave.</summary>
        private IFbTokenHierarchy ParseFormulaText()
        {
            IFbTokenHierarchy tokenHierarchy = _expressionParser.Parse(FormulaText, TokenHierarchy.Host);
            IFbFunctionToken functionToken = tokenHierarchy.GetFirstFbFunctionToken();
            string format = null;
            FieldDataTypeEnum dataType = 0;
            if (functionToken != null && TokenHierarchy.GetFirstFbFunctionToken()?.TryGetFieldFormatInfo(ref format, ref dataType) == true)
            {
                functionToken.SetFieldFormatInfo(format, dataType);
            }
            return tokenHierarchy;
        }

        private void OnUserAction(UserActionData userActionData)
        {
            if (userActionData.UserAction == UserActionEnum.ExcelCellSelectionChanged)
            {
                ExcelReferencePicked?.Invoke(userActionData.Text);
            }
        }

        private void OnUiIsLoaded(UserControl view)
        {
            _host.StartWindowManagement(view);
            _host.SetDragHandle(view);
            _host.SetWidthHandle(view, view);
            _host.SetPreferredWindowDimensions();
        }

        public void Dispose()
        {
            _uiIsLoadedToken?.Dispose();
            _uiIsLoadedToken = null;
            _userActionToken?.Dispose();
            _userActionToken = null;
        }
    }
}
