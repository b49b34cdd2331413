/*
 * Builds a Unity container for the function builder, fills it with every service, view, view
 * model, token and processor type, then creates the WPF root element for a host. CreateRootElement
 * wraps the host cookie in an adapter, runs a Bootstrapper over a new container, and resolves the
 * host view, the host view model and the function builder view model, linking them through
 * DataContext and properties. Host-specific registrations come only after the host view model
 * exists, because they read its HostingApp to choose which functions stay visible. Within
 * RegisterDependencies the logger and global exception handlers come first, and the metadata
 * instance registered there is the one FilterMetadata later flags. A static flag makes the
 * process-wide exception handlers attach only once, however many roots are created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Talrotro.ApiService;
using Talrotro.FunctionBuilder.Common;
using Talrotro.FunctionBuilder.Common.ApiSettings;
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.IO;
using Talrotro.FunctionBuilder.Common.Interfaces;
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.Common.Parsers;
using Talrotro.FunctionBuilder.FieldsService;
using Talrotro.FunctionBuilder.Model;
using Talrotro.FunctionBuilder.Model.Analyzers;
using Talrotro.FunctionBuilder.Model.DataModel;
using Talrotro.FunctionBuilder.Metadata.Di;
using Talrotro.FunctionBuilder.Metadata.Elements;
using Talrotro.FunctionBuilder.Metadata.Elements.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Enumerations;
using Talrotro.FunctionBuilder.Metadata.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Parsers;
using Talrotro.FunctionBuilder.ParamsService;
using Talrotro.FunctionBuilder.Services;
using Talrotro.FunctionBuilder.Services.Bql;
using Talrotro.FunctionBuilder.Services.DynamicParameter;
using Talrotro.FunctionBuilder.Services.FunctionDataResolver;
using Talrotro.FunctionBuilder.Services.Matching;
using Talrotro.FunctionBuilder.Services.Metadata;
using Talrotro.FunctionBuilder.Services.Placeholder;
using Talrotro.FunctionBuilder.Services.Preferences;
using Talrotro.FunctionBuilder.UI;
using Talrotro.FunctionBuilder.UI.Data;
using Talrotro.FunctionBuilder.UI.DependencyInjection;
using Talrotro.FunctionBuilder.UI.ExternalValueManagement;
using Talrotro.FunctionBuilder.UI.Helpers;
using Talrotro.FunctionBuilder.UI.Hintage;
using Talrotro.FunctionBuilder.UI.Hintage.Processor;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.FunctionBuilder.UI.Parser.ExpressionParser2;
using Talrotro.FunctionBuilder.UI.UserInput;
using Talrotro.FunctionBuilder.UI.UserInput.Analyzers;
using Talrotro.FunctionBuilder.UI.UserInput.ErrorsAndWarnings;
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;
using Talrotro.FunctionBuilder.UI.UserInput.Processor;
using Talrotro.FunctionBuilder.UI.ViewModel;
using Talrotro.FunctionBuilder.ValueService;
using Talrotro.FunctionBuilder.UI.ViewModel.AC;
using Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2;
using Talrotro.FunctionBuilder.UI.ViewModel.FilterUi;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;
using Markout.Input.Interfaces;
using Markout.Output.Inlines;
using Microsoft.Practices.Prism.Events;
using Talrotro.FunctionBuilder.MetadataDefinitions.Builders;
using Talrotro.FunctionBuilder.SecuritiesService;
using Talrotro.FunctionBuilder.SmartClientFunctionBuilderHost.Excel;
using Talrotro.FunctionBuilder.SmartClientFunctionBuilderHost.View;
using Talrotro.FunctionBuilder.SmartClientFunctionBuilderHost.ViewModel;
using Talrotro.Util.ServiceAdapters;
using Markout.Input.Parser;
using Microsoft.Practices.Unity;
using Talrotro.FunctionBuilder.MetadataDefinitions.CustomFilters;

namespace Talrotro.FunctionBuilder.SmartClientFunctionBuilderHost
{
    /// <summary>
    /// One instance is made per CreateRootElement call; it carries the container being filled and
    /// the logger that the global exception handlers write through.
    /// </summary>
    public class Bootstrapper
    {
        #region Public Members

        /// <summary>
        /// Filled inside RegisterDependencies with the container's IFbLogger singleton unless a
        /// logger was assigned before Run; the global exception handlers read this property each
        /// time an exception event fires, not when they are attached.
        /// </summary>
        public IFbLogger Logger { get; set; }
        /// <summary>
        /// Must be assigned before Run, since Run publishes it to DiContainerProvider and every
        /// registration is made into it; CreateRootElement sets it through the object initializer.
        /// </summary>
        public UnityContainer Container { get; set; }

		/// <summary>
		/// Creates a configured host view given a host adapter
		/// </summary>
		public static UIElement CreateRootElement(object cookie)
        {
            // Declared outside the try so the resolved view can be returned after it; when an
            // exception occurs, the catch rethrows, so this method never returns a half-built
            // view.
            FunctionBuilderHostView functionBuilderHostView = null;
            // Declared outside the try so the catch block can resolve the logger from the same
            // container that RegisterDependencies filled.
            UnityContainer container = null;

            try
            {
                // SynchronizationContext.Current is read on the thread that calls
                // CreateRootElement and handed to the adapter with the cookie, so the calling
                // thread decides which context the adapter receives.
                var hostAdapter = new SmartClientHostAdapter(cookie, SynchronizationContext.Current, true);

                container = new UnityContainer();
                // The container is assigned through the initializer so Run can publish it and
                // register into it; every Resolve below relies on what Run registers.
                var bootStrapper = new Bootstrapper { Container = container };
                bootStrapper.Run();

                // The host view is built by Unity from the container filled by Run.
                functionBuilderHostView = container.Resolve<FunctionBuilderHostView>();
                // The concrete host view model type is registered with a container-controlled
                // lifetime, so later resolutions of FunctionBuilderHostViewModel from this
                // container return this same object.
                var hostViewModel = container.Resolve<FunctionBuilderHostViewModel>();
                // SetEventSinks and the initialization-parameter check below both reach the
                // adapter through this property, so it has to be assigned before them.
                hostViewModel.HostAdapter = hostAdapter;
                // The outer host view binds to the host view model, while the inner FbView gets
                // the function builder view model just below.
                functionBuilderHostView.DataContext = hostViewModel;

                // FunctionBuilderViewModel is registered as transient, so this Resolve creates a
                // new object; that one object is then given both to the inner view's DataContext
                // and to the host view model, so both refer to the same instance.
                var fbViewModel = container.Resolve<FunctionBuilderViewModel>();
                functionBuilderHostView.FunctionBuilderContainerView.FbView.DataContext = fbViewModel;
                hostViewModel.FunctionBuilderViewModel = fbViewModel;

                // Runs after the view models are wired because the branch taken depends on
                // hostViewModel.HostingApp; it also registers the Predicate<IFunctionMetadata>
                // singleton that FilterMetadata resolves.
                RegisterHostSpecificDependencies(container, hostViewModel);

                // The host view model is passed for all three sink arguments; what each position
                // receives is decided by SetEventSinks.
                hostViewModel.HostAdapter.SetEventSinks(hostViewModel, hostViewModel, hostViewModel);

                // The ContainsKey check runs first so the indexer is read only for a present key.
                // Example: a value of " ofc.functionbuilder_noresize " trims to a case-insensitive
                // match of NORESIZE_COMPONENT_NAME; any other value, or no key, leaves
                // WindowHandling as the view model set it.
                if (hostViewModel.HostAdapter.InitializationParameters.ContainsKey(FunctionBuilderHostViewModel.COMPONENT_NAME_KEY)
                    && hostViewModel.HostAdapter.InitializationParameters[FunctionBuilderHostViewModel.COMPONENT_NAME_KEY].Trim().Equals(NORESIZE_COMPONENT_NAME, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Chosen only for the no-resize component name; every other component keeps
                    // the view model's default window handling.
                    hostViewModel.WindowHandling = WindowHandlingEnum.Disable;
                }
            }
            catch (Exception e)
            {
                // The finally block rethrows no matter how logging ends, so a failure inside
                // logging cannot swallow the original error.
                try
                {
                    // Uses the IFbLogger singleton that RegisterDependencies registers, under the
                    // logger name "Bootstrapper".
                    container.Resolve<IFbLogger>().GetLogger("Bootstrapper").ErrorException("Bootstrappper error", e);
                }
                finally
                {
                    // Propagates the caught exception to the caller; if the logging call above
                    // threw, that logging exception is discarded and this one propagates instead.
                    throw e;
                }
            }

            // Reached only when every step above succeeded, so the view returned has its
            // DataContext, inner view model and host-specific registrations in place.
            return functionBuilderHostView;
        }

        /// <summary>
        /// Run
        /// </summary>
        public void Run()
        {
            // Configure the MetadataDi to use the same container during startup
            DiContainerProvider.Container = Container;
            // DiContainerProvider.Container is set first, so code that reaches the container
            // through that provider while the registrations and early resolutions below run sees
            // this same container.
            RegisterDependencies();
        }

        #endregion
        #region Private Members

        /// <summary>
        /// Configure FilterMetadataPredicate and FieldsLookupAsyncService  specific to host type
        /// </summary>
        /// <param name="container"></param>
        /// <param name="functionBuilderHostViewModel"></param>
        static private void RegisterHostSpecificDependencies(IUnityContainer container, FunctionBuilderHostViewModel functionBuilderHostViewModel)
        {
            // Every branch registers one Predicate<IFunctionMetadata> singleton that decides
            // whether a function stays visible; only the Excel and Word branches go on to apply it
            // to the metadata.
            switch (functionBuilderHostViewModel.HostingApp)
            {
                case HostingAppEnum.Excel:
                    {
                        // Excel uses a deny list: a function passes unless its Id equals an entry
                        // of FunctionsNotAvailableInMsExcel, ignoring case. Example: Id "bdh.1PT"
                        // fails and is hidden, while "BDH" passes.
                        container.RegisterInstance<Predicate<IFunctionMetadata>>(
                            fmd => FunctionsNotAvailableInMsExcel.All(fa => !string.Equals(fa, fmd.Id, StringComparison.InvariantCultureIgnoreCase)),
                            new ContainerControlledLifetimeManager());

                        // Must follow the registration above, because FilterMetadata resolves the
                        // predicate from the container rather than receiving it as an argument.
                        FilterMetadata(container);
                        break;
                    }
                case HostingAppEnum.Word:
                    {
                        // Word uses an allow list: a function passes only when its Id matches
                        // "BDP" or "BDH.1pt", ignoring case. Example: "bdp" passes, while "BDH"
                        // fails and is hidden.
                        container.RegisterInstance<Predicate<IFunctionMetadata>>(
                            fmd => FunctionsAvailableInMsWord.Any(fa => string.Equals(fa, fmd.Id, StringComparison.InvariantCultureIgnoreCase)),
                            new ContainerControlledLifetimeManager());

                        // Applied after the Word predicate is registered, for the same reason as
                        // in the Excel branch.
                        FilterMetadata(container);

                        // Fetches the named singleton registered in RegisterDependencies; the as
                        // cast gives null when that instance is not a FieldsLookupAsyncService, in
                        // which case the filter below is skipped.
                        var fieldsLookupAsyncService = container.Resolve<IStandardSetProviderAsyncService>(SetProviderServices.FieldsLookup.ToString())
                                                          as FieldsLookupAsyncService;
                        if (fieldsLookupAsyncService != null)
                        {
                            // The filter returns false for every item whose IsRealtime is true and
                            // true for every other item, so under Word only non-realtime entries
                            // pass it.
                            fieldsLookupAsyncService.FieldsFilter = kdt => { return !kdt.IsRealtime; };
                        }
                        break;
                    }
                // Hosts other than Excel and Word get a predicate that accepts every function, and
                // FilterMetadata is not called, so no IsVisible flag is changed here.
                default:
                    {
                        container.RegisterInstance<Predicate<IFunctionMetadata>>(
                            (fmd) => { return true; },
                            new ContainerControlledLifetimeManager());
                        break;
                    }
            }
        }

        /// <summary>
        /// Internal setting of the IsVisible property on the elements so that they do not show up in the Browser
        /// Needs to be called *after* FilterMetadataPredicate have been bound to the UnityContainer
        /// </summary>
        static private void FilterMetadata(IUnityContainer container)
        {
            // All three dependencies are resolved from the container; the predicate is the one
            // registered just before this call in RegisterHostSpecificDependencies.
            var logger = container.Resolve<IFbLogger>();
            var fbMetadata = container.Resolve<IFunctionBuilderMetadata>();
            var badFmdPredicate = container.Resolve<Predicate<IFunctionMetadata>>();

            // If any of the three is null, filtering is skipped and every function keeps its
            // current visibility.
            if (logger != null && fbMetadata != null && badFmdPredicate != null)
            {
                // The count is logged before and after; it stays the same in both lines because
                // entries are only flagged, not removed from Functions.
                logger.GetLogger("Bootstrapper").Info(String.Format("Filtering Metadata START function count = {0}", fbMetadata.Functions.Count));
                // Functions failing the predicate get IsVisible set to false; functions that pass
                // are left as they were, not set to true. ToList supplies List.ForEach. Example
                // under Word with BDP, BDH and BDH.1pt: only BDH is flagged, and the count stays
                // 3.
                fbMetadata.Functions.Where(f => !badFmdPredicate(f)).ToList().ForEach(f => { f.IsVisible = false; });
                logger.GetLogger("Bootstrapper").Info(String.Format("Filtering Metadata DONE function count = {0}", fbMetadata.Functions.Count));
            }
        }

        /// <summary>
        /// Register all dependency injection implementations
        /// </summary>
        private void RegisterDependencies()
        {
            #region Logging

            // The logger singleton is registered before anything else so the start message, the
            // Logger property and the exception handlers can all use it.
            Container.RegisterInstance<IFbLogger>(new FbLogger(), new ContainerControlledLifetimeManager());
            Container.Resolve<IFbLogger>().GetLogger(this).Info("Bootstrapping FunctionBuilder");

            // Keeps a logger assigned before Run; otherwise takes the container singleton, and it
            // is set before the exception handlers are attached because they log through this
            // property.
            Logger = Logger ?? Container.Resolve<IFbLogger>();
            RegisterGlobalExceptionHandlers();

            #endregion

            #region UI

            // Activators
            Container.RegisterType<IUnityFactory, UnityFactory>(new ContainerControlledLifetimeManager());
            // The factory is a container singleton; each view below is registered under the same
            // name as its view model, for example "BrowserDialog" for both BrowserView and
            // BrowserViewModel.
            var unityFactory = Container.Resolve<IUnityFactory>();
            //Viewer registrations
            unityFactory.Register<System.Windows.Controls.UserControl, Talrotro.FunctionBuilder.UI.View.BrowserView>("BrowserDialog");
            // The BaseViewModel half of the "BrowserDialog" pair; the names must stay identical
            // for the two registrations to share a key.
            unityFactory.Register<Talrotro.FunctionBuilder.UI.ViewModel.BaseViewModel, Talrotro.FunctionBuilder.UI.ViewModel.BrowserViewModel>("BrowserDialog");

            unityFactory.Register<System.Windows.Controls.UserControl, Talrotro.FunctionBuilder.UI.View.CalendarView>("CalendarDialog");
            // Same pairing under "CalendarDialog".
            unityFactory.Register<Talrotro.FunctionBuilder.UI.ViewModel.BaseViewModel, Talrotro.FunctionBuilder.UI.ViewModel.CalendarViewModel>("CalendarDialog");

            unityFactory.Register<System.Windows.Controls.UserControl, Talrotro.FunctionBuilder.UI.View.DateSelectionView>("DateSelectionDialog");
            // Same pairing under "DateSelectionDialog".
            unityFactory.Register<Talrotro.FunctionBuilder.UI.ViewModel.BaseViewModel, Talrotro.FunctionBuilder.UI.ViewModel.DateSelectionViewModel>("DateSelectionDialog");

            unityFactory.Register<System.Windows.Controls.UserControl, Talrotro.FunctionBuilder.UI.View.UserPreferencesView>("UserPreferencesDialog");
            // Same pairing under "UserPreferencesDialog".
            unityFactory.Register<Talrotro.FunctionBuilder.UI.ViewModel.BaseViewModel, Talrotro.FunctionBuilder.UI.ViewModel.UserPreferencesViewModel>("UserPreferencesDialog");


            // Autocomplete view models are keyed by the names of AutocompleteDisplayEnum members
            // through ToString, so renaming an enum member changes its registration key; each is
            // passed a container-controlled lifetime manager.
            unityFactory.Register<IAutocompleteViewModel, Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteListViewModel>(Talrotro.FunctionBuilder.UI.Enumerations.AutocompleteDisplayEnum.List.ToString(), new ContainerControlledLifetimeManager());
            // The date-related autocomplete modes below follow the same key scheme, one
            // registration per display mode.
            unityFactory.Register<IAutocompleteViewModel, Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2.PickFromCalendarViewModel>(Talrotro.FunctionBuilder.UI.Enumerations.AutocompleteDisplayEnum.PickFromCalendar.ToString(), new ContainerControlledLifetimeManager());
            unityFactory.Register<IAutocompleteViewModel, Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2.TypeADateViewModel>(Talrotro.FunctionBuilder.UI.Enumerations.AutocompleteDisplayEnum.TypeADate.ToString(), new ContainerControlledLifetimeManager());
            unityFactory.Register<IAutocompleteViewModel, Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2.CalendarOrFiscalPeriodViewModel>(Talrotro.FunctionBuilder.UI.Enumerations.AutocompleteDisplayEnum.CalendarOrFiscalPeriod.ToString(), new ContainerControlledLifetimeManager());
            unityFactory.Register<IAutocompleteViewModel, Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2.DateRelativeToTodayViewModel>(Talrotro.FunctionBuilder.UI.Enumerations.AutocompleteDisplayEnum.DateRelativeToToday.ToString(), new ContainerControlledLifetimeManager());
            unityFactory.Register<IAutocompleteViewModel, Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2.DateRelativeToStartDateViewModel>(Talrotro.FunctionBuilder.UI.Enumerations.AutocompleteDisplayEnum.DateRelativeToStartDate.ToString(), new ContainerControlledLifetimeManager());
            unityFactory.Register<IAutocompleteViewModel, Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2.DateRelativeToEndDateViewModel>(Talrotro.FunctionBuilder.UI.Enumerations.AutocompleteDisplayEnum.DateRelativeToEndDate.ToString(), new ContainerControlledLifetimeManager());
            unityFactory.Register<IAutocompleteViewModel, Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2.DeltaDateViewModel>(Talrotro.FunctionBuilder.UI.Enumerations.AutocompleteDisplayEnum.DeltaDate.ToString(), new ContainerControlledLifetimeManager());
            // Field, function, derivative identifier, BQR window editor and BChain predicate modes
            // are registered the same way.
            unityFactory.Register<IAutocompleteViewModel, Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteFieldListViewModel>(Talrotro.FunctionBuilder.UI.Enumerations.AutocompleteDisplayEnum.FieldList.ToString(), new ContainerControlledLifetimeManager());
            unityFactory.Register<IAutocompleteViewModel, Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteFunctionListViewModel>(Talrotro.FunctionBuilder.UI.Enumerations.AutocompleteDisplayEnum.FunctionList.ToString(), new ContainerControlledLifetimeManager());
            unityFactory.Register<IAutocompleteViewModel, Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDerivativeIdentifierViewModel>(Talrotro.FunctionBuilder.UI.Enumerations.AutocompleteDisplayEnum.DerivativeIdentifier.ToString(), new ContainerControlledLifetimeManager());
            unityFactory.Register<IAutocompleteViewModel, Talrotro.FunctionBuilder.UI.ViewModel.AutocompleteDate2.BqrWindowEditorViewModel>(Talrotro.FunctionBuilder.UI.Enumerations.AutocompleteDisplayEnum.BqrWindowEditor.ToString(), new ContainerControlledLifetimeManager());
            unityFactory.Register<IAutocompleteViewModel, Talrotro.FunctionBuilder.UI.ViewModel.BChainPredicateAutocompleteViewModel>(Talrotro.FunctionBuilder.UI.Enumerations.AutocompleteDisplayEnum.BChainPredicate.ToString(), new ContainerControlledLifetimeManager());


			// The filter UI view model is keyed by the name of
			// AutocompleteFilterUiEnum.ParameterId.
			unityFactory.Register<IAutocompleteFilterUiViewModel, AutocompleteParameterIdFilterUiViewModel>(Talrotro.FunctionBuilder.UI.Enumerations.AutocompleteFilterUiEnum.ParameterId.ToString(), new ContainerControlledLifetimeManager());

            // Function analyzers are keyed by function id strings; BDH and BTH are registered
            // without a lifetime manager argument, while BQR gets a container-controlled one.
            unityFactory.Register<IFbFunctionAnalyzer, FunctionAnalyzerBDH>("BDH");
            unityFactory.Register<IFbFunctionAnalyzer, FunctionAnalyzerBTH>("BTH");
            unityFactory.Register<IFbFunctionAnalyzer, FunctionAnalyzerBQR>("BQR", new ContainerControlledLifetimeManager());

			// A different AutocompleteListViewModel class, the one from the AC namespace,
			// registered transient under its own name, separate from the List display mode
			// registration above.
			unityFactory.Register<IAutocompleteListViewModel, Talrotro.FunctionBuilder.UI.ViewModel.AC.AutocompleteListViewModel>("BChainPredicateAutocompleteList", new TransientLifetimeManager());

            // The helpers, parsers and external value services here are container singletons;
            // IExternalValueService maps to the Excel implementation whatever the hosting
            // application.
            Container.RegisterType<ILiteralValueConcurrentDictionary, LiteralValueConcurrentDictionary>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IExcelHelper, ExcelHelper>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IExcelRefAndRangeParser, ExcelRefAndRangeParser>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IWordBookmarkReferenceParser, WordBookmarkReferenceParser>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IExternalValueService, Services.ExcelExternalValueService>(new ContainerControlledLifetimeManager());
            // Single shared parser for external value references.
            Container.RegisterType<IExternalValueReferenceParser, ExternalValueReferenceParser>(new ContainerControlledLifetimeManager());
            #endregion

            #region Metadata

            // CalendarCodes
            var calendarCodesFromFileService = new CalendarCodesFromFileService("{BlpApiPath}\\cdrlist.tbl");
            // BuildUp applies the container's property and method injection to an object
            // constructed by hand with its path argument; the instance is then registered as a
            // named singleton under the enum member name.
            Container.BuildUp(calendarCodesFromFileService);
            // Keyed by SetProviderServices.CalendarCodes.ToString(), so consumers resolve
            // ISetProviderService<string> by that name.
            Container.RegisterInstance<ISetProviderService<string>>(SetProviderServices.CalendarCodes.ToString(), calendarCodesFromFileService, new ContainerControlledLifetimeManager());

            // CurrencyCodes
            var currencyCodesFromFileService = new CurrencyCodesFromFileService("{BlpApiPath}\\Ccylist.tbl");
            // Same pattern as the calendar codes, keyed by the CurrencyCodes name.
            Container.BuildUp(currencyCodesFromFileService);
            Container.RegisterInstance<ISetProviderService<string>>(SetProviderServices.CurrencyCodes.ToString(), currencyCodesFromFileService, new ContainerControlledLifetimeManager());

            // Realtime Fields
            var realtimeFieldsFromFileService = new RealtimeFieldsFromFileService("{BlpApiPath}\\Office Tools\\bbfieldsrt.tbl");
            // Same pattern, keyed by the RealtimeFields name.
            Container.BuildUp(realtimeFieldsFromFileService);
            Container.RegisterInstance<ISetProviderService<string>>(SetProviderServices.RealtimeFields.ToString(), realtimeFieldsFromFileService, new ContainerControlledLifetimeManager());

            // Commonly Used Fields File Service
            var defaultFieldsService = new DefaultFieldsService("{BlpApiPath}\\..\\API\\Office Tools\\FbCommonlyUsedFieldsCache.xml");
            Container.BuildUp(defaultFieldsService);
            // RegisterInstance without a lifetime manager gives Unity's default
            // container-controlled lifetime; the name "DefaultFieldsService" keeps it apart from
            // the BQL instance of the same type registered below.
            Container.RegisterInstance(typeof(DefaultFieldsService), "DefaultFieldsService", defaultFieldsService);

            // BQL Metadata Provider
            if (ApiRegistrySettings.IsEnabledForBundledMetadata())
            {
                // Only one of the two providers is registered, chosen by the registry setting;
                // either way it becomes the single IBqlMetadataProvider singleton.
                var bqlMetadataProvider = new BqlMetadataRPlusBundleProvider("bof-functionbuilder-bql-metadata", 2, "BqlMetadata.json.gzip");
                Container.BuildUp(bqlMetadataProvider);
                Container.RegisterInstance(typeof(IBqlMetadataProvider), bqlMetadataProvider, new ContainerControlledLifetimeManager());
            }
            else
            {
                // File-based provider used when bundled metadata is not enabled, after the same
                // BuildUp step.
                var bqlMetadataProvider = new BqlMetadataFileProvider("{BlpApiPath}\\..\\API\\Office Tools\\BqlMetadata.json.gzip");
                Container.BuildUp(bqlMetadataProvider);
                Container.RegisterInstance(typeof(IBqlMetadataProvider), bqlMetadataProvider, new ContainerControlledLifetimeManager());
            }

            // Commonly Used Fields File Service (BQL)
            defaultFieldsService = new DefaultFieldsService("{BlpApiPath}\\..\\API\\Office Tools\\BqlCommonlyUsedFieldsCache.xml");
            // The variable is reused, but this is a new object registered under
            // "DefaultBqlFieldsService", so the earlier registration stays resolvable by its own
            // name.
            Container.BuildUp(defaultFieldsService);
            Container.RegisterInstance(typeof(DefaultFieldsService), "DefaultBqlFieldsService", defaultFieldsService);

            // BQL Fields
            Container.RegisterType<ISearchService, BqlFieldsService>("BqlFieldsService", new ContainerControlledLifetimeManager());
            // BQL and BChain field searches share the ISearchService interface and are told apart
            // only by their names.
            Container.RegisterType<ISearchService, BChainFieldsService>("BChainFieldsService", new ContainerControlledLifetimeManager());

            // BQL Parameters
            var bqlParameters = new BqlParametersService();
            // Built by hand, injected with BuildUp, and registered under "BqlParameters".
            Container.BuildUp(bqlParameters);
            Container.RegisterInstance(typeof(ISearchService), "BqlParameters", bqlParameters);

            // New services for FQL
            Container.RegisterType<ISearchService, BqlRelationalOperatorsService>("BqlRelationalOperators", new ContainerControlledLifetimeManager());
            // Each operator and value service is a named ISearchService singleton, created on
            // first resolution.
            Container.RegisterType<ISearchService, BqlLogicalOperatorsService>("BqlLogicalOperators", new ContainerControlledLifetimeManager());
            Container.RegisterType<ISearchService, BqlEqualityValuesService>("BqlEqualityValues", new ContainerControlledLifetimeManager());
            Container.RegisterType<ISearchService, BqlDefaultValuesService>("BqlDefaultValues", new ContainerControlledLifetimeManager());
            Container.RegisterType<ISearchService, BqlEnumeratedFieldValueService>("BqlEnumeratedFieldValues", new ContainerControlledLifetimeManager());

            // BChain Fields Lookup Async Service
            Container
                .RegisterInstance<IStandardSetProviderAsyncService>(SetProviderServices.FieldsLookupBchain.ToString(),
                Container.Resolve<BChainFieldsLookupAsyncService>(),
                new ContainerControlledLifetimeManager());

            // BQL Fields Lookup Async Service
            Container
                .RegisterInstance<IStandardSetProviderAsyncService>(SetProviderServices.FieldsLookupBql.ToString(),
                Container.Resolve<BqlFieldsLookupAsyncService>(),
                new ContainerControlledLifetimeManager());

            // BQL Field Overrides Lookup Async Service
            Container
                .RegisterInstance<IStandardSetProviderAsyncService>(SetProviderServices.BqlFieldOverridesLookup.ToString(),
                Container.Resolve<BqlFieldOverridesLookupAsyncService>(),
                new ContainerControlledLifetimeManager());

            // Currency Objects
            Container.RegisterInstance<ISetProviderService<string>>(SetProviderServices.CurrencyCorporateBonds.ToString(),
                Container.Resolve<PlaceholderCurveSchemaService>(),
                new ContainerControlledLifetimeManager());

            // Securities Lookup
            Container
                .RegisterInstance<IStandardSetProviderAsyncService>(SetProviderServices.SecuritiesLookup.ToString(),
                Container.Resolve<SecuritiesLookupAsyncServiceBasv>(),
                new ContainerControlledLifetimeManager());

            // Fields Lookup Async Service
            Container
                .RegisterInstance<IStandardSetProviderAsyncService>(SetProviderServices.FieldsLookup.ToString(),
                Container.Resolve<FieldsLookupAsyncService>(),
                new ContainerControlledLifetimeManager());

            // SWPM Fields Lookup Async Service
            Container
                .RegisterInstance<IStandardSetProviderAsyncService>(SetProviderServices.SWPMFieldsLookup.ToString(),
                Container.Resolve<SWPMFieldsLookupAsyncService>(),
                new ContainerControlledLifetimeManager());

            // Field Overrides Lookup Async Service
            Container
                .RegisterInstance<IStandardSetProviderAsyncService>(SetProviderServices.FieldOverridesLookup.ToString(),
                Container.Resolve<FieldOverridesLookupAsyncService>(),
                new ContainerControlledLifetimeManager());

            // User Defined Fields Lookup Async Service
            Container
                .RegisterInstance<IStandardSetProviderAsyncService>(SetProviderServices.UdFieldsLookup.ToString(),
                Container.Resolve<UdFieldsLookupAsyncService>(),
                new ContainerControlledLifetimeManager());

            // Broker Code Lookup Async Service
            Container
                .RegisterInstance<IStandardSetProviderAsyncService>(SetProviderServices.BrokerCode.ToString(),
                Container.Resolve<Talrotro.FunctionBuilder.Services.Brokers.BrokerLookupAsyncService>(),
                new ContainerControlledLifetimeManager());

            // Screener Async Services
            var screenerAsyncService = Container.Resolve<global::ScreenerService.ScreenerAsyncService>();
            // The screener service is registered here and kept in a local variable so the criteria
            // service can be given the same instance.
            Container.RegisterInstance<IStandardSetProviderAsyncService>(SetProviderServices.ScreenerLookup.ToString(), screenerAsyncService, new ContainerControlledLifetimeManager());
            var screenerCriteriaAsyncService = Container.Resolve<ScreenerService.ScreenerCriteriaAsyncService>();
            // Links the criteria service to the registered screener instance rather than to a
            // second one the container might build.
            screenerCriteriaAsyncService.ScreenerAsyncService = screenerAsyncService;
            // Registered under a different interface, IAsyncService of int to a string sequence,
            // keyed by ScreenerCriteriaLookup.
            Container.RegisterInstance<IAsyncService<int, IEnumerable<string>>>(SetProviderServices.ScreenerCriteriaLookup.ToString(), screenerCriteriaAsyncService, new ContainerControlledLifetimeManager());

            // DynamicParameterServices FieldsLookup
            var fieldsParameterService = Container.Resolve<DynamicParameterService>();
            // Each Resolve of DynamicParameterService here yields a separate object, because no
            // lifetime for that type is registered at this point; each one is set to a different
            // service type before being stored as a named singleton.
            fieldsParameterService.DynamicParameterServiceType = DynamicParameterServicesEnum.FieldsLookup;
            Container.RegisterInstance<IDynamicParameterService>(DynamicParameterServicesEnum.FieldsLookup.ToString(), fieldsParameterService, new ContainerControlledLifetimeManager());

            // DynamicParameterServices FieldsAndAppendFieldLookup
            var fieldsAndAppendFieldParameterService = Container.Resolve<DynamicParameterService>();
            // Second separate instance, configured for FieldsAndAppendFieldLookup.
            fieldsAndAppendFieldParameterService.DynamicParameterServiceType = DynamicParameterServicesEnum.FieldsAndAppendFieldLookup;
            Container.RegisterInstance<IDynamicParameterService>(DynamicParameterServicesEnum.FieldsAndAppendFieldLookup.ToString(), fieldsAndAppendFieldParameterService, new ContainerControlledLifetimeManager());

            // DynamicParameterServices PreferencesLookup
            var preferencesParameterService = Container.Resolve<DynamicParameterService>();
            // Third separate instance, configured for PreferencesLookup.
            preferencesParameterService.DynamicParameterServiceType = DynamicParameterServicesEnum.PreferencesLookup;
            Container.RegisterInstance<IDynamicParameterService>(DynamicParameterServicesEnum.PreferencesLookup.ToString(), preferencesParameterService, new ContainerControlledLifetimeManager());

            // The implied-value and FXAP registrations exist only when this registry setting is
            // not disabled; otherwise resolving these names finds no registration.
            if (!ApiRegistrySettings.IsDisabledForDynamicBFxImplied()) // DynamicParameterServices ImpliedValuesLookup
            {
                var parameterService = Container.Resolve<DynamicParameterService>();
                // The parameterService variable is reused, but each Resolve gives a new object, so
                // each named registration keeps its own service type.
                parameterService.DynamicParameterServiceType = DynamicParameterServicesEnum.ImpliedValuesLookup;
                Container.RegisterInstance<IDynamicParameterService>(DynamicParameterServicesEnum.ImpliedValuesLookup.ToString(), parameterService, new ContainerControlledLifetimeManager());

                // DynamicParameterServices ImpliedValuesAndAppendLookup
                parameterService = Container.Resolve<DynamicParameterService>();
                // New instance set to ImpliedValuesAndAppendLookup.
                parameterService.DynamicParameterServiceType = DynamicParameterServicesEnum.ImpliedValuesAndAppendLookup;
                Container.RegisterInstance<IDynamicParameterService>(DynamicParameterServicesEnum.ImpliedValuesAndAppendLookup.ToString(), parameterService, new ContainerControlledLifetimeManager());

                // DynamicParameterServices ImpliedDatesLookup
                parameterService = Container.Resolve<DynamicParameterService>();
                // New instance set to ImpliedDatesLookup.
                parameterService.DynamicParameterServiceType = DynamicParameterServicesEnum.ImpliedDatesLookup;
                Container.RegisterInstance<IDynamicParameterService>(DynamicParameterServicesEnum.ImpliedDatesLookup.ToString(), parameterService, new ContainerControlledLifetimeManager());

                // FXAP market info requests follow the resolve-then-register pattern under their
                // enum names.
                Container
                    .RegisterInstance<IStandardSetProviderAsyncService>(SetProviderServices.FxapSourceMarketInfo.ToString(),
                        Container.Resolve<DerivativesService.FXAP.FxapSourceMarketInfoRequest>(),
                        new ContainerControlledLifetimeManager());

                // Same pattern, keyed by FxapMarketTypeMarketInfo.
                Container
                    .RegisterInstance<IStandardSetProviderAsyncService>(SetProviderServices.FxapMarketTypeMarketInfo.ToString(),
                        Container.Resolve<DerivativesService.FXAP.FxapMarketTypeMarketInfoRequest>(),
                        new ContainerControlledLifetimeManager());

                // Registered transient, so each resolution of "FxapSchemaRequest" creates a new
                // request object.
                Container
                    .RegisterType<IFunctionParamsService, DerivativesService.FXAP.FxapSchemaRequest>("FxapSchemaRequest",
                        new TransientLifetimeManager());
            }

            // FxTkSource Lookup Async Service
            Container
                .RegisterInstance<IStandardSetProviderAsyncService>(SetProviderServices.FxTkSourceLookup.ToString(),
                Container.Resolve<DerivativesService.FxTkSourceLookupAsyncService>(),
                new ContainerControlledLifetimeManager());

            // FxTkMarketType Lookup Async Service
            Container
                .RegisterInstance<IStandardSetProviderAsyncService>(SetProviderServices.FxTkMarketTypeLookup.ToString(),
                    Container.Resolve<DerivativesService.FxTkMarketTypeLookupAsyncService>(),
                    new ContainerControlledLifetimeManager());

            // VaLuE Lookup Async Service
            Container
                .RegisterInstance<IStandardSetProviderAsyncService>(SetProviderServices.ViaFields.ToString(),
                Container.Resolve<ViaFieldsAsyncService>(),
                new ContainerControlledLifetimeManager());

            // Launchpad Group Name Lookup Async Service
            Container
                .RegisterInstance<IStandardSetProviderAsyncService>(SetProviderServices.LpGroupName.ToString(),
                Container.Resolve<Talrotro.FunctionBuilder.Services.TerminalConnect.LpGroupNameService>(),
                new ContainerControlledLifetimeManager());

            // Params Service
            Container.RegisterType<IBaseParamsService, BaseParamsService>(new TransientLifetimeManager());

            // API Service
            Container.RegisterType<IApiService, ApiService.ApiService>(new TransientLifetimeManager());

            // Specific Params Services
            Container.RegisterType<IFunctionParamsService, DlibFunctionParamsService>("DlibFunctionParamsService", new TransientLifetimeManager());
            // The specific params services are transient and told apart by their names.
            Container.RegisterType<IFunctionParamsService, FxFunctionParamsService>("FxFunctionParamsService", new TransientLifetimeManager());

            // FieldOverrides
            Container.RegisterType<IFieldOverridesLookupService, FieldOverridesLookupService>(new ContainerControlledLifetimeManager());

            //Matching services
            Container.RegisterType<IMatchingService, FunctionMatcher>("FunctionMatcher", new ContainerControlledLifetimeManager());
            // Flavor analyzers are keyed by the function ids "BDH" and "BSRCH".
            Container.RegisterType<IFunctionFlavorAnalyzer, FunctionFlavorAnalyzerBdh>("BDH", new ContainerControlledLifetimeManager());
            Container.RegisterType<IFunctionFlavorAnalyzer, FunctionFlavorAnalyzerBsrch>("BSRCH", new ContainerControlledLifetimeManager());

            // Value Lookup Service
            Container.RegisterType<IFieldValueLookupService, FieldValueLookupService>(new ContainerControlledLifetimeManager());

            // ValueAsync Lookup Service
            Container.RegisterType<IFieldValueLookupAsyncService, FieldValueLookupAsyncService>(new ContainerControlledLifetimeManager());

            // FunctionDataResolver Service
            Container.RegisterType<IFunctionDataResolverService, FunctionDataResolverService>(new ContainerControlledLifetimeManager());

            // Securities Lookup
            Container.RegisterType<ISecurityLookupAsyncService, SecurityLookupAsyncServiceBasv>(new ContainerControlledLifetimeManager());

            // Lookup and resolver services in this block are unnamed container singletons.
            Container.RegisterType<IFieldLookupAsyncService, FieldLookupAsyncService>(new ContainerControlledLifetimeManager());

            // Dynamic Parameter Services
            Container.RegisterType<IDynamicParameterService, DynamicParameterService>(new ContainerControlledLifetimeManager());

            // FunctionBuilder Metadata
            var functionBuilderMetadata = FunctionBuilderMetadataBuilder.Build();
            // The metadata is built once here; this same instance is registered below and later
            // has IsVisible flags changed by FilterMetadata.
            functionBuilderMetadata.GetSanityErrors();

            // Custom Filters
            Container.RegisterType<IFunctionMetadataCustomFilter, BDHIntradayTickCustomFieldFilter>(nameof(BDHIntradayTickCustomFieldFilter), new ContainerControlledLifetimeManager());

            // The one IFunctionBuilderMetadata singleton, resolved later by FilterMetadata.
            Container.RegisterInstance<IFunctionBuilderMetadata>(functionBuilderMetadata, new ContainerControlledLifetimeManager());

            #endregion

            #region Preferences

            // Preference data and service are singletons, so every consumer of this container
            // shares one preferences state.
            Container.RegisterType<IPreferencesData, PreferencesData>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IPreferencesService, PreferencesService>(new ContainerControlledLifetimeManager());

            #endregion

            #region Model Tokenization

            // Token types are transient: each resolution creates a new token object.
            Container.RegisterType<IFbErrorToken, FbErrorToken>(new TransientLifetimeManager());
            Container.RegisterType<IFbFunctionIdToken, FbFunctionIdToken>(new TransientLifetimeManager());
            Container.RegisterType<IFbFunctionToken, FbFunctionToken>(new TransientLifetimeManager());
            Container.RegisterType<IFbParameterToken, FbParameterToken>(new TransientLifetimeManager());
            Container.RegisterType<IFbParameterIdToken, FbParameterIdToken>(new TransientLifetimeManager());
            Container.RegisterType<IFbParameterValueToken, FbParameterValueToken>(new TransientLifetimeManager());
            Container.RegisterType<IFbParameterValueOverrideToken, FbParameterValueOverrideToken>(new TransientLifetimeManager());
            Container.RegisterType<IFbTextBlockToken, FbTextBlockToken>(new TransientLifetimeManager());
            Container.RegisterType<IFbTextToken, FbTextToken>(new TransientLifetimeManager());
            Container.RegisterType<IFbLiteralToken, FbLiteralToken>(new TransientLifetimeManager());
            Container.RegisterType<IFbTokenHierarchy, FbTokenHierarchy>(new TransientLifetimeManager());
            Container.RegisterType<IFbBlobToken, FbBlobToken>(new TransientLifetimeManager());
            #endregion

            #region UserInput

            // User-input processors are registered as concrete singletons, so each processor class
            // has one shared instance per container.
            Container.RegisterType<AbandonEditToTarget>(new ContainerControlledLifetimeManager());
            Container.RegisterType<AdjustTokenHierarchy>(new ContainerControlledLifetimeManager());
            Container.RegisterType<AdjustTokenHierarchy>(new ContainerControlledLifetimeManager());
            Container.RegisterType<AutocompleteNavigateDown>(new ContainerControlledLifetimeManager());
            Container.RegisterType<AutocompleteNavigateUp>(new ContainerControlledLifetimeManager());
            Container.RegisterType<AutocompleteSelect>(new ContainerControlledLifetimeManager());
            Container.RegisterType<AutocompleteSelectParameterId>(new ContainerControlledLifetimeManager());
            Container.RegisterType<CancelEdit>(new ContainerControlledLifetimeManager());
            Container.RegisterType<CloseNestedFunctionBuilders>(new ContainerControlledLifetimeManager());
            Container.RegisterType<CycleDisplayMode>(new ContainerControlledLifetimeManager());
            Container.RegisterType<Delete>(new ContainerControlledLifetimeManager());
            Container.RegisterType<EditFunctionId>(new ContainerControlledLifetimeManager());
            Container.RegisterType<EditTokenValue>(new ContainerControlledLifetimeManager());
            Container.RegisterType<EnableSpecialKeys>(new ContainerControlledLifetimeManager());
            Container.RegisterType<EnterInEdit>(new ContainerControlledLifetimeManager());
            Container.RegisterType<EscapeInEdit>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ExcelF4Function>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ExitFunctionBuilder>(new ContainerControlledLifetimeManager());
            Container.RegisterType<FinalProcessing>(new ContainerControlledLifetimeManager());
            Container.RegisterType<FixupTypeDateInFieldInBDH>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IfOtherToken>(new ContainerControlledLifetimeManager());
            Container.RegisterType<Initialize>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ReplaceWithExcelReference>(new ContainerControlledLifetimeManager());
            Container.RegisterType<SaveFunctionToTarget>(new ContainerControlledLifetimeManager());
            Container.RegisterType<SelectFirstChild>(new ContainerControlledLifetimeManager());
            Container.RegisterType<SelectOriginatingToken>(new ContainerControlledLifetimeManager());
            Container.RegisterType<SetInterlockedParameters>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ShowFunctionHelp>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ShowHelp>(new ContainerControlledLifetimeManager());
            Container.RegisterType<SplitOrRejoin>(new ContainerControlledLifetimeManager());
            Container.RegisterType<TerminateEdit>(new ContainerControlledLifetimeManager());
            Container.RegisterType<TerminateFunctionIdEdit>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ToggleAutocomplete>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ToggleInsideAutocomplete>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ToggleQuote>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ToggleShowMore>(new ContainerControlledLifetimeManager());
            Container.RegisterType<UpdateAutocomplete>(new ContainerControlledLifetimeManager());
            Container.RegisterType<UpdatePunctuation>(new ContainerControlledLifetimeManager());

            #endregion

            #region Hintage

            // Hint processors are named singletons whose keys repeat their class names.
            Container.RegisterType<IHintProcessor, FunctionIdHintProcessor>("FunctionIdHintProcessor", new ContainerControlledLifetimeManager());
            Container.RegisterType<IHintProcessor, SecuritiesParameterHintProcessor>("SecuritiesParameterHintProcessor", new ContainerControlledLifetimeManager());
            Container.RegisterType<IHintProcessor, FieldsParameterHintProcessor>("FieldsParameterHintProcessor", new ContainerControlledLifetimeManager());
            Container.RegisterType<IHintProcessor, KnownParameterHintProcessor>("KnownParameterHintProcessor", new ContainerControlledLifetimeManager());
            Container.RegisterType<IHintProcessor, DateParameterHintProcessor>("DateParameterHintProcessor", new ContainerControlledLifetimeManager());
            Container.RegisterType<IHintProcessor, OptionalParameterHintProcessor>("OptionalParameterHintProcessor", new ContainerControlledLifetimeManager());
            Container.RegisterType<IHintProcessor, OptionalParameterTogglableQuoteHintProcessor>("OptionalParameterTogglableQuoteHintProcessor", new ContainerControlledLifetimeManager());
            Container.RegisterType<IHintProcessor, ListlessOptionalParameterHintProcessor>("ListlessOptionalParameterHintProcessor", new ContainerControlledLifetimeManager());
            Container.RegisterType<IHintProcessor, OptionalParameterIdHintProcessor>("OptionalParameterIdHintProcessor", new ContainerControlledLifetimeManager());
            Container.RegisterType<IHintProcessor, TextBlockHintProcessor>("TextBlockHintProcessor", new ContainerControlledLifetimeManager());

            #endregion

            #region UserInput

            // Registered under the base processor type with its class name as key.
            Container.RegisterType<BaseUserActionProcessor, BDHFieldsParameterTokenProcessor>("BDHFieldsParameterTokenProcessor", new ContainerControlledLifetimeManager());

            #endregion

            #region Markout

            // Two named registrations of the same parser type give two separate singletons, one
            // per name.
            Container.RegisterType<MarkoutParser>("FaqMarkoutParser", new ContainerControlledLifetimeManager());
            Container.RegisterType<MarkoutParser>("HintMarkoutParser", new ContainerControlledLifetimeManager());
            // One shared renderer per container.
            Container.RegisterType<MarkoutRenderer>(new ContainerControlledLifetimeManager());


            // The tag resolver is registered by name under the Markout resolver interface.
            Container.RegisterType<Markout.Input.Interfaces.IExternalTagResolver, Talrotro.FunctionBuilder.UI.MarkoutTagResolvers.CommodityTickerMarkoutTagResolver>("CommodityTickerMarkoutTagResolver", new ContainerControlledLifetimeManager());


            #endregion

            #region Prepend and Apppend

            // Single shared analyzer.
            Container.RegisterType<IPrependAndAppendTokenAnalyzer, PrependAndAppendTokenAnalyzer>(new ContainerControlledLifetimeManager());
            #endregion

            #region IO

            // Single shared path converter.
            Container.RegisterType<IBlpApiPathConverter, BlpApiPathConverter>(new ContainerControlledLifetimeManager());

            #endregion

            #region Data

            // A singleton, so every component resolving the holder sees the same edit-cancellation
            // data.
            Container.RegisterType<EditCancellationDataHolder>(new ContainerControlledLifetimeManager());

            #endregion

            #region Miscellaneous

            // A single Prism EventAggregator, so all components built by this container publish
            // and subscribe through the same instance.
            Container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IModelMetadataHelper, ModelMetadataHelper>(new ContainerControlledLifetimeManager());
            // UserActionManager is transient, so each resolution creates a new manager.
            Container.RegisterType<UserActionManager>(new TransientLifetimeManager());
            Container.RegisterType<IUserActionProcessorHelper, UserActionProcessorHelper>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IUiAutomationHelper, UiAutomationHelper>(new ContainerControlledLifetimeManager());

            #endregion

            #region ErrorsAndWarnings
            // Single shared errors and warnings processor.
            Container.RegisterType<IErrorsAndWarningsProcessor, ErrorsAndWarningsProcessor>(new ContainerControlledLifetimeManager());
            #endregion

            #region UserAction

            Container.RegisterType<IUserActionAnalyzer, UserActionAnalyzer>(new ContainerControlledLifetimeManager());
            // This transient registration is later replaced by the container-controlled
            // registration for the same type, so the later lifetime is the one in effect.
            Container.RegisterType<IExpressionFormatter, ExpressionFormatter>(new TransientLifetimeManager());

            #endregion

            #region Interfaces

            // The host view model is registered under two interfaces and its own type;
            // CreateRootElement resolves the concrete type.
            Container.RegisterType<IHost, FunctionBuilderHostViewModel>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IParameterExternalValueResolver, FunctionBuilderHostViewModel>(new ContainerControlledLifetimeManager());
            Container.RegisterType<FunctionBuilderHostViewModel>(new ContainerControlledLifetimeManager());
            // The autocomplete controller is a singleton, while the prompt and hint types below
            // are transient.
            Container.RegisterType<IAutocomplete, AutocompleteControllerViewModel>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IPrompt, PromptViewModel>(new TransientLifetimeManager());
            Container.RegisterType<IHintManager, HintManager>(new TransientLifetimeManager());
            Container.RegisterType<IHintViewModel, HintViewModel>(new TransientLifetimeManager());
            // Single shared external value manager.
            Container.RegisterType<IExternalValueManager, ExternalValueManager>(new ContainerControlledLifetimeManager());

            #endregion

            #region Functions

            // One shared expression parser per container.
            Container.RegisterType<IExpressionParser, FbExpressionParser2>(new ContainerControlledLifetimeManager());
            // Re-registers IExpressionFormatter with a container-controlled lifetime, which
            // overrides the earlier transient registration.
            Container.RegisterType<IExpressionFormatter, ExpressionFormatter>(new ContainerControlledLifetimeManager());
			// Transient, so each Resolve of FunctionBuilderViewModel creates a new one;
			// CreateRootElement resolves it once per root.
			Container.RegisterType<FunctionBuilderViewModel>(new TransientLifetimeManager());
			#endregion
        }


        /// <summary>
        /// Helper for registering the global exception handlers
        /// Logs unhanded excptions
        /// </summary>
        void RegisterGlobalExceptionHandlers()
        {
            // The handlers attach to process-wide events, so only the first bootstrap adds them;
            // they keep that Bootstrapper alive and log through its Logger.
            if (Interlocked.Exchange(ref _globalExceptionHandlersRegistered, 1) == 1)
            {
                // Exchange stores 1 and returns the old value atomically: the first caller sees 0
                // and attaches the handlers, while every later caller, even one running at the
                // same time, sees 1 and leaves here.
                return;
            }

            // The handler only logs the exception object; it does not stop the process from
            // terminating after an unhandled exception.
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
                                                          {
                                                              // The lambda captures this Bootstrapper, so the
                                                              // message goes through its Logger as it stands when
                                                              // the event fires.
                                                              Logger.GetLogger(this).Error("GLOBAL ERROR UnhandledException: " + args.ExceptionObject);
                                                          };

            // Logs faulted tasks whose exceptions were never observed; the handler does not call
            // SetObserved, so the runtime's own policy for such exceptions still applies.
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (sender, args) =>
                                                                             {
                                                                                 Logger.GetLogger(this).Error(
                                                                                     "GLOBAL ERROR UnobservedTaskException: " + args.Exception);
                                                                             };
        }        
        #endregion

        /// <summary>
        /// Set to 1 once the global exception handlers are registered in this process.
        /// </summary>
        private static int _globalExceptionHandlersRegistered;

        /// <summary>
        /// Allow list for Word, compared with each function metadata Id ignoring case.
        /// </summary>
        private static readonly string[] FunctionsAvailableInMsWord = { "BDP", "BDH.1pt" };

        /// <summary>
        /// Deny list for Excel, compared in the same case-insensitive way.
        /// </summary>
        private static readonly string[] FunctionsNotAvailableInMsExcel = { "BDH.1pt" };

        /// <summary>
        /// Matched against the trimmed component-name initialization parameter, ignoring case, to
        /// turn window handling off.
        /// </summary>
        private const string NORESIZE_COMPONENT_NAME = "OFC.FUNCTIONBUILDER_NORESIZE";
    }
}
