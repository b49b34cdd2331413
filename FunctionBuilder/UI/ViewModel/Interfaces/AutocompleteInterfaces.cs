/*
 * Declares two empty interfaces, implemented by the autocomplete and filter UI view models.
 */
namespace Talrotro.FunctionBuilder.UI.ViewModel.Interfaces
{
    public interface IAutocompleteViewModel { }

    public interface IAutocompleteFilterUiViewModel { }
}
