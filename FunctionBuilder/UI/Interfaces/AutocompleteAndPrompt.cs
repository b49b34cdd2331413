/*
 * Declares two empty marker interfaces, implemented by the autocomplete controller and prompt view
 * models.
 */
namespace Talrotro.FunctionBuilder.UI.Interfaces
{
    public interface IAutocomplete { }

    public interface IPrompt { }
}
