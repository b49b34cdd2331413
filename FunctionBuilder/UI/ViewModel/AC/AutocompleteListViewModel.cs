/*
 * Declares an empty list view model interface and a class implementing it.
 */
namespace Talrotro.FunctionBuilder.UI.ViewModel.AC
{
    public interface IAutocompleteListViewModel { }

    public class AutocompleteListViewModel : IAutocompleteListViewModel { }
}
