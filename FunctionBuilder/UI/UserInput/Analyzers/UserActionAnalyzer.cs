/*
 * Declares an empty user action analyzer interface and a class implementing it.
 */
namespace Talrotro.FunctionBuilder.UI.UserInput.Analyzers
{
    public interface IUserActionAnalyzer { }

    public class UserActionAnalyzer : IUserActionAnalyzer { }
}
