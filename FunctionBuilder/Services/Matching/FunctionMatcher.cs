/*
 * Declares an empty matching interface and FunctionMatcher, which implements it.
 */
namespace Talrotro.FunctionBuilder.Services.Matching
{
    public interface IMatchingService { }

    public class FunctionMatcher : IMatchingService { }
}
