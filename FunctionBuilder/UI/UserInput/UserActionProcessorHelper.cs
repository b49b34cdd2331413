/*
 * Declares a class implementing the empty IUserActionProcessorHelper interface, adding no members.
 */
using Talrotro.FunctionBuilder.UI.UserInput.Interfaces;

namespace Talrotro.FunctionBuilder.UI.UserInput
{
    public class UserActionProcessorHelper : IUserActionProcessorHelper { }
}
