using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.Common.Interfaces;
using Talrotro.FunctionBuilder.SmartClientFunctionBuilderHost.Excel;
using Talrotro.FunctionBuilder.SmartClientFunctionBuilderHost.Interfaces;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Talrotro.FunctionBuilder.SmartClientFunctionBuilderHost.Services
{
    /// <summary>
    /// Converts "external values" (i.e. parameters defined in a FunctionInvocation) into actual external values
    /// used at the time the function is evaluated.
    /// - External values that are literals stay as is.
    /// - External values that are references to Excel cells are looked up whenever the 
    /// actual external value is needed.
    /// </summary>
    public class ExcelExternalValueService : IExternalValueService
    {
        private Random _random = new Random();

        /// <summary>
        /// ExcelHelper is a wrapper that validates whether a string is a valid cell reference.
        /// </summary>
        [Microsoft.Practices.Unity.Dependency]
        public IExcelHelper ExcelHelper { get; set; }

        /// <summary>
        /// ExcelResolver looks up the values of cell references.
        /// </summary>
        public IExcelResolver ExcelResolver { get; set; }

        public Task<IEnumerable<ExternalValue>> GetExternalValueAsync(IEnumerable<ExternalValue> externalValues)
        {
            // Work is synchronous; the task is already finished when returned, and failures
            // surface as a faulted task rather than a thrown exception.
            var taskCompletionSource = new TaskCompletionSource<IEnumerable<ExternalValue>>();

            try
            {
                // Materialised once so the input sequence is enumerated a single time.
                var evList = externalValues.ToList();

                //create a list of the non-literal parameters
                var nonLiteralValues = evList.Where(ev => ev.IsValueLiteral == false).ToList();

                //these are user entered values, their resolved value is their text
                nonLiteralValues.ForEach(ev => ev.ResolvedValue = ev.TextValue);


                //create lists of cell references (which need to be resolved) and literals (which do not need to be resolved)
                var literalValues = evList.Where(ev => ev.IsValueLiteral == true).ToList();

                //create a list of cell references
                var parameterCellReferences = literalValues.Where(ev => ExcelHelper.GetStringIsCellReference(ev.TextValue)).ToList();

                //create a list of literals
                var literals = literalValues.Where(ev => !ExcelHelper.GetStringIsCellReference(ev.TextValue)).ToList();

                // With no cell references and no non-literal values, the result is the literals
                // alone and the resolver is never needed.
                if (parameterCellReferences.Any() || nonLiteralValues.Any())
                {
                    // A missing resolver is an error even when only non-literal values are
                    // present.
                    if (ExcelResolver != null)
                    {
                        IEnumerable<ExternalValue> resolvedCellValues = ExcelResolver.ResolveCellValues(parameterCellReferences);

                        // Union the results; the literals stay as they are
                        taskCompletionSource.SetResult(resolvedCellValues.Union(nonLiteralValues).Union(literals));
                    }
                    else
                    {
                        throw new ApplicationException("ExcelExternalValueService Error: the ExcelResolver is not set.");
                    }
                }
                else
                {
                    taskCompletionSource.SetResult(literals);
                }

            }
            catch (Exception ex)
            {
                // Also catches the missing-resolver exception, so it reaches callers through the
                // task.
                taskCompletionSource.SetException(ex);
            }

            return taskCompletionSource.Task;
        }
    }
}
