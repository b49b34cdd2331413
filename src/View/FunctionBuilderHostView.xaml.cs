/*
 * Code-behind for a WPF host control whose constructor attaches load and unload handlers, with
 * Unity supplying the container, logger, factory and event aggregator through property injection.
 * On its first load the control detaches its load handler and, if its DataContext is a
 * FunctionBuilderHostViewModel, publishes UiIsLoadedEvent through that view model's event
 * aggregator, carrying FunctionBuilderContainerView.FbView.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.UI.DependencyInjection;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.SmartClientFunctionBuilderHost.ViewModel;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;

namespace Talrotro.FunctionBuilder.SmartClientFunctionBuilderHost.View
{
    /// <summary>
    ///     Interaction logic for FunctionBuilderHostView.xaml
    /// </summary>
    public partial class FunctionBuilderHostView : UserControl
    {
        private IEventAggregator _eventAggregator;

        private SubscriptionToken _subscriptionTokenShowDialogEvent;
        private SubscriptionToken _subscriptionTokenCloseDialogEvent;
        private SubscriptionToken _subscriptionTokenSoundEvent;

        private SubscriptionToken _subscriptionFocusModalDialogEvent;

        private Window _modalDialogWindow;

        public FunctionBuilderHostView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        [Microsoft.Practices.Unity.Dependency]
        public IUnityContainer Container { get; set; }

        [Microsoft.Practices.Unity.Dependency]
        public IFbLogger Logger { get; set; }

        [Microsoft.Practices.Unity.Dependency]
        public IEventAggregator EventAggregator
        {
            get => _eventAggregator;
            // Keeps the first non-null value assigned; once it is set, later assignments are
            // ignored.
            set
            {
                if (_eventAggregator == null)
                {
                    _eventAggregator = value;
                }
            }
        }

        [Microsoft.Practices.Unity.Dependency]
        public IUnityFactory Factory { get; set; }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Unsubscribes at once so the UiIsLoadedEvent publish happens only on the first
            // Loaded, even if the control is later reloaded into the tree.
            Loaded -= OnLoaded;
            if (GetVm() != null)
            {
                GetVm()
                 .EventAggregator.GetEvent<UiIsLoadedEvent>()
                 .Publish(FunctionBuilderContainerView.FbView);

            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
        }

        /// <summary>
        /// Returns null when the DataContext is unset or of another type, which makes OnLoaded skip
        /// publishing.
        /// </summary>
        private FunctionBuilderHostViewModel GetVm()
        {
            return DataContext as FunctionBuilderHostViewModel;
        }
    }
}
