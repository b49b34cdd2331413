/*
 * Declares three member-less classes: two set-provider async services and one implementing the
 * function-parameter service interface.
 */
using Talrotro.FunctionBuilder.Common;
using Talrotro.FunctionBuilder.ParamsService;

namespace DerivativesService.FXAP
{
    public class FxapSourceMarketInfoRequest : IStandardSetProviderAsyncService { }

    public class FxapMarketTypeMarketInfoRequest : IStandardSetProviderAsyncService { }

    public class FxapSchemaRequest : IFunctionParamsService { }
}
