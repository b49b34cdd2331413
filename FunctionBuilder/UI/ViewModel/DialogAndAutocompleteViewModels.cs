/*
 * Declares empty view models: four dialog ones deriving from BaseViewModel, five implementing
 * IAutocompleteViewModel, and one each for IAutocomplete and IPrompt. Its
 * AutocompleteListViewModel is a separate type from the one in ViewModel.AC, so usings decide
 * which one a name means.
 */
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.ViewModel
{
    public class BrowserViewModel : BaseViewModel { }

    public class CalendarViewModel : BaseViewModel { }

    public class DateSelectionViewModel : BaseViewModel { }

    public class UserPreferencesViewModel : BaseViewModel { }

    public class AutocompleteListViewModel : IAutocompleteViewModel { }

    public class AutocompleteFieldListViewModel : IAutocompleteViewModel { }

    public class AutocompleteFunctionListViewModel : IAutocompleteViewModel { }

    public class AutocompleteDerivativeIdentifierViewModel : IAutocompleteViewModel { }

    public class BChainPredicateAutocompleteViewModel : IAutocompleteViewModel { }

    public class AutocompleteControllerViewModel : IAutocomplete { }

    public class PromptViewModel : IPrompt { }
}
