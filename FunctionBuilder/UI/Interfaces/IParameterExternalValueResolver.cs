using System.Collections.Generic;
using Talrotro.FunctionBuilder.Metadata.Data.Interfaces;

namespace Talrotro.FunctionBuilder.UI.Interfaces
{
    /// <summary>Sets each parameter's external values from what its value names in the host.</summary>
    public interface IParameterExternalValueResolver
    {
        void ResolveExternalValues(IEnumerable<IParameterValueData> parameterValueDatas);
    }
}
