/*
 * Declares an empty helper interface, which UserActionProcessorHelper implements.
 */
namespace Talrotro.FunctionBuilder.UI.UserInput.Interfaces
{
    public interface IUserActionProcessorHelper { }
}
