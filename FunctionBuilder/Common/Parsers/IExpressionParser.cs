using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Model.DataModel;

namespace Talrotro.FunctionBuilder.Common.Parsers
{
    public interface IExpressionParser
    {
        /// <summary>The tokens of a formula, with or without its leading '='.</summary>
        IFbTokenHierarchy Parse(string text, HostingAppEnum host);
    }
}
