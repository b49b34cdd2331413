/*
 * Declares one operation that maps a sequence of external values to a sequence of resolved cell
 * values.
 */
using System.Collections.Generic;
using Talrotro.FunctionBuilder.Common.Data;

namespace Talrotro.FunctionBuilder.SmartClientFunctionBuilderHost.Interfaces
{
	public interface IExcelResolver
	{
		IEnumerable<ExternalValue> ResolveCellValues(IEnumerable<ExternalValue> externalValues);
	}
}
