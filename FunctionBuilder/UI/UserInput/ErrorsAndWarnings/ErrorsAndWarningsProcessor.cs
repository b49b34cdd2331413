/*
 * Declares an empty errors-and-warnings processor interface and a class implementing it.
 */
namespace Talrotro.FunctionBuilder.UI.UserInput.ErrorsAndWarnings
{
    public interface IErrorsAndWarningsProcessor { }

    public class ErrorsAndWarningsProcessor : IErrorsAndWarningsProcessor { }
}
