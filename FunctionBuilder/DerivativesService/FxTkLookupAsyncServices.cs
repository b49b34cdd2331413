/*
 * Declares two member-less classes implementing the set-provider async service marker interface.
 */
using Talrotro.FunctionBuilder.Common;

namespace DerivativesService
{
    public class FxTkSourceLookupAsyncService : IStandardSetProviderAsyncService { }

    public class FxTkMarketTypeLookupAsyncService : IStandardSetProviderAsyncService { }
}
