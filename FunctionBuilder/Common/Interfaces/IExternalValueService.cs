/*
 * Declares an asynchronous service taking a sequence of external values and returning another
 * sequence of them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Talrotro.FunctionBuilder.Common.Data;

namespace Talrotro.FunctionBuilder.Common.Interfaces
{
    public interface IExternalValueService
    {
        Task<IEnumerable<ExternalValue>> GetExternalValueAsync(IEnumerable<ExternalValue> externalValues);
    }
}
