/*
 * Runs ExcelUtil, ExcelCellContentList and ExcelRefAndRangeParser against an Excel Application
 * that the constructor fills. Book2 has a Data sheet with 7 in B1. Book1 has Data and Other
 * sheets, where Data holds tickers in A1 and A2 and 42.5 in B1. xUnit creates a new instance for
 * each test, so every test starts from this same workbook state.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.Common.Parsers;
using Talrotro.Util;
using Talrotro.Util.Excel;
using Xunit;

public class ExcelWorkbookTests
{
    private readonly Application _app = new Application("Excel.ExcelWorkbookTests");
    private readonly Worksheet _data;
    private readonly Worksheet _other;

    public ExcelWorkbookTests()
    {
        _app.Workbooks.Add("Book2.xlsx").Sheets.Add("Data").get_Range("B1").Value = 7.0;
        var book = _app.Workbooks.Add("Book1.xlsx");
        _data = book.Sheets.Add("Data");
        _other = book.Sheets.Add("Other");
        _data.get_Range("A1").Value = "IBM US Equity";
        _data.get_Range("B1").Value = 42.5;
        _data.get_Range("A2").Value = "MSFT US Equity";
    }

    [Fact]
    public void SetFormulaWritesIntoTheAddressedSheetElseTheActiveOne()
    {
        ExcelUtil.SetFormula(_app, new ExcelAddress("[Book1.xlsx]Other!$C$3"), "=BDP(\"IBM US Equity\",\"PX_LAST\")");
        // An address without a book or sheet goes to the active sheet, which the assertion below
        // expects to be Data.
        ExcelUtil.SetFormula(_app, new ExcelAddress("D4"), "=SUM(B1)");

        Assert.Equal("=BDP(\"IBM US Equity\",\"PX_LAST\")", _other.get_Range("C3").Formula);
        Assert.Equal("=SUM(B1)", _data.get_Range("D4").Formula);
    }

    [Fact]
    public void AFormulaExcelRejectsThrows()
    {
        Assert.Throws<COMException>(() => ExcelUtil.SetFormula(_app, new ExcelAddress("C3"), "=BDP(\"IBM US Equity\",\"PX_LAST\""));
        // A formula that Excel rejects throws COMException and leaves the cell's Formula empty.
        Assert.Equal(string.Empty, _data.get_Range("C3").Formula);
    }

    [Fact]
    public void EvaluateGivesTheValueOfTheReferencedCellInItsSheetAndBook()
    {
        // The reference is read relative to the given sheet's workbook unless it names another
        // book, as the Book2 case shows.
        Assert.Equal(42.5, ExcelUtil.Evaluate(_other, "Data!$B$1"));
        Assert.Equal(7.0, ExcelUtil.Evaluate(_other, "[Book2.xlsx]Data!$B$1"));
        // A range evaluates to the value of its top-left cell.
        Assert.Equal("IBM US Equity", ExcelUtil.Evaluate(_data, "A1:B2"));
    }

    [Fact]
    public void CellContentListReadsNonEmptyValuesRowByRowWithinTheCap()
    {
        // Values are read row by row as text, so 42.5 comes back as "42.5", and empty cells are
        // skipped; the second constructor argument caps the count, so a cap of 1 gives only A1.
        Assert.Equal(new[] { "IBM US Equity", "42.5", "MSFT US Equity" }, new ExcelCellContentList(_app, 20).GetValues(new ExcelAddress("Data!A1:C3")));
        Assert.Equal(new[] { "IBM US Equity" }, new ExcelCellContentList(_app, 1).GetValues(new ExcelAddress("Data!A1:B2")));
    }

    [Fact]
    public void RangeParserFollowsNamesThatHoldAnAddress()
    {
        var names = new LiteralValueConcurrentDictionary();
        names.SetFrom(new Dictionary<string, string> { { "Tickers", "Data!$A$1:$A$2" }, { "Field", "PX_LAST" } });
        var parser = new ExcelRefAndRangeParser { LiteralValueDictionary = names };

        // Name lookup ignores case, and a name counts as a range only when its value is an
        // address; Field holds PX_LAST and the ticker text is no name, so both fail.
        Assert.True(parser.TryGetIsRange("tickers", out var lookup));
        Assert.Equal("Data!$A$1:$A$2", lookup);
        Assert.False(parser.TryGetIsRange("Field", out _));
        Assert.False(parser.TryGetIsRange("IBM US Equity", out _));
        Assert.True(parser.TryGetIsExcelAddress(lookup, out var address));
        // The looked-up text Data!$A$1:$A$2 spans two rows.
        Assert.Equal(2, address.RowCount);
        Assert.False(parser.TryGetIsExcelAddress("IBM US Equity", out _));
    }
}
