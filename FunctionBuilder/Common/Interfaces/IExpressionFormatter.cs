using Talrotro.FunctionBuilder.Model.DataModel;

namespace Talrotro.FunctionBuilder.Common.Interfaces
{
    public interface IExpressionFormatter
    {
        /// <summary>The formula with its leading '=', as Excel takes it.</summary>
        string FormatAsExcelExpression(IFbTokenHierarchy tokenHierarchy);

        /// <summary>The formula without '=', as Word stores it.</summary>
        string Format(IFbTokenHierarchy tokenHierarchy);
    }
}
