/*
 * Declares two empty interfaces; one member-less class implements the first and two implement the
 * second.
 */
namespace Talrotro.FunctionBuilder.ParamsService
{
    public interface IBaseParamsService { }

    public class BaseParamsService : IBaseParamsService { }

    public interface IFunctionParamsService { }

    public class DlibFunctionParamsService : IFunctionParamsService { }

    public class FxFunctionParamsService : IFunctionParamsService { }
}
