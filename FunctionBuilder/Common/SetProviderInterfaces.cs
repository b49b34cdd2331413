/*
 * Declares three member-less marker interfaces, two of them generic.
 */
namespace Talrotro.FunctionBuilder.Common
{
    public interface IStandardSetProviderAsyncService { }

    public interface ISetProviderService<T> { }

    public interface IAsyncService<TRequest, TResult> { }
}
