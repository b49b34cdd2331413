/*
 * Checks how ExcelExternalValueService fills ResolvedValue. Literal values that parse as Excel
 * addresses go to the IExcelResolver, values typed by the user take their own text, and other
 * literals stay unresolved. The CellResolver fake records what it receives and answers each value
 * with text built from its TextValue, so the tests can see which values reached it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.SmartClientFunctionBuilderHost.Excel;
using Talrotro.FunctionBuilder.SmartClientFunctionBuilderHost.Interfaces;
using Talrotro.FunctionBuilder.SmartClientFunctionBuilderHost.Services;
using Xunit;

public class ExcelExternalValueServiceTests
{
    private class CellResolver : IExcelResolver
    {
        public List<ExternalValue> Received { get; } = new List<ExternalValue>();

        public IEnumerable<ExternalValue> ResolveCellValues(IEnumerable<ExternalValue> externalValues)
        {
            Received.AddRange(externalValues);
            // Sets ResolvedValue on the same objects it was given, so the test can read the
            // results through its own references.
            return externalValues.Select(ev => { ev.ResolvedValue = "value of " + ev.TextValue; return ev; }).ToList();
        }
    }

    private static ExcelExternalValueService Service(IExcelResolver resolver) =>
        new ExcelExternalValueService { ExcelHelper = new ExcelHelper(), ExcelResolver = resolver };

    [Fact]
    public async Task CellReferencesAreResolvedAndUserValuesKeepTheirText()
    {
        var resolver = new CellResolver();
        var cell = new ExternalValue { TextValue = "Sheet1!B2", IsValueLiteral = true };
        var typed = new ExternalValue { TextValue = "IBM US Equity", IsValueLiteral = false };
        var literal = new ExternalValue { TextValue = "PX_LAST", IsValueLiteral = true };

        var result = (await Service(resolver).GetExternalValueAsync(new[] { cell, typed, literal })).ToList();

        // Only the literal that is a cell address reaches the resolver, while the result keeps all
        // three values in their input order.
        Assert.Equal(new[] { cell }, resolver.Received);
        Assert.Equal(new[] { cell, typed, literal }, result);
        Assert.Equal("value of Sheet1!B2", cell.ResolvedValue);
        Assert.Equal("IBM US Equity", typed.ResolvedValue);
        // A literal that is not an address, such as a field name, keeps a null ResolvedValue.
        Assert.Null(literal.ResolvedValue);
    }

    [Fact]
    public async Task OnlyLiteralsAreReturnedAsTheyAreWithoutTheResolver()
    {
        var literal = new ExternalValue { TextValue = "PX_LAST", IsValueLiteral = true };

        // With only literals that are not addresses, the service is expected to finish without a
        // resolver.
        Assert.Equal(new[] { literal }, await Service(null).GetExternalValueAsync(new[] { literal }));
    }

    [Fact]
    public void AMissingResolverFaultsTheTask()
    {
        var typed = new ExternalValue { TextValue = "IBM US Equity", IsValueLiteral = false };

        var task = Service(null).GetExternalValueAsync(new[] { typed });

        // A value that is not literal faults the task when no resolver is set, although in the
        // first test such a value just keeps its own text; the fault is read from the returned
        // task without awaiting it.
        Assert.True(task.IsFaulted);
        Assert.IsType<ApplicationException>(task.Exception.InnerException);
    }
}
