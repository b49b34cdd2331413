/*
 * Declares an empty data-resolver service interface and a class implementing it.
 */
namespace Talrotro.FunctionBuilder.Services.FunctionDataResolver
{
    public interface IFunctionDataResolverService { }

    public class FunctionDataResolverService : IFunctionDataResolverService { }
}
