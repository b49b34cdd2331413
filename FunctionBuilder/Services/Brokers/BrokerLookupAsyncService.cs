/*
 * Declares one member-less class implementing the set-provider async service marker interface.
 */
using Talrotro.FunctionBuilder.Common;

namespace Talrotro.FunctionBuilder.Services.Brokers
{
    public class BrokerLookupAsyncService : IStandardSetProviderAsyncService { }
}
