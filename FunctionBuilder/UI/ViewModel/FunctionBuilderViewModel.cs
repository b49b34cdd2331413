using System;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Events;
using Talrotro.FunctionBuilder.Common.Interfaces;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Interfaces;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    /// <summary>
    /// The builder: it holds the formula being built and, once its view is loaded, hands the
    /// view to the host's window management.
    /// </summary>
    public class FunctionBuilderViewModel : BaseViewModel, IDisposable
    {
        private readonly IHost _host;
        private readonly IExpressionFormatter _expressionFormatter;
        private SubscriptionToken _uiIsLoadedToken;

        public FunctionBuilderViewModel(IEventAggregator eventAggregator, IHost host, IExpressionFormatter expressionFormatter)
        {
            _host = host;
            _expressionFormatter = expressionFormatter;
            _uiIsLoadedToken = eventAggregator.GetEvent<UiIsLoadedEvent>().Subscribe(OnUiIsLoaded);
        }

        public IFbTokenHierarchy TokenHierarchy { get; private set; }

        public string FormulaText { get; private set; } = string.Empty;

        /// <summary>Starts building the formula; null starts an empty one.</summary>
        public void Initialize(IFbTokenHierarchy tokenHierarchy)
        {
            TokenHierarchy = tokenHierarchy;
            FormulaText = tokenHierarchy == null ? string.Empty : _expressionFormatter.Format(tokenHierarchy);
            NotifyFor(nameof(TokenHierarchy));
            NotifyFor(nameof(FormulaText));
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
        }
    }
}
