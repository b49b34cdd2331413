/*
 * Declares an empty interface and a member-less class implementing it.
 */
namespace Talrotro.FunctionBuilder.Model
{
    public interface IPrependAndAppendTokenAnalyzer { }

    public class PrependAndAppendTokenAnalyzer : IPrependAndAppendTokenAnalyzer { }
}
