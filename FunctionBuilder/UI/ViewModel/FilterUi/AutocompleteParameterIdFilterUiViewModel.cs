/*
 * Declares a class implementing the empty filter UI view model interface, adding nothing.
 */
using Talrotro.FunctionBuilder.UI.ViewModel.Interfaces;

namespace Talrotro.FunctionBuilder.UI.ViewModel.FilterUi
{
    public class AutocompleteParameterIdFilterUiViewModel : IAutocompleteFilterUiViewModel { }
}
