/*
 * Declares a member-less set-provider service and an empty interface paired with a member-less
 * class implementing it.
 */
using Talrotro.FunctionBuilder.Common;

namespace Talrotro.FunctionBuilder.SecuritiesService
{
    public class SecuritiesLookupAsyncServiceBasv : IStandardSetProviderAsyncService { }

    public interface ISecurityLookupAsyncService { }

    public class SecurityLookupAsyncServiceBasv : ISecurityLookupAsyncService { }
}
