/*
 * Checks how ExcelAddress splits Excel address text into book, sheet and local address, which
 * texts IsAddressFormatValid rejects, and how Resize and ToString rebuild an address from its
 * parts.
 */
using Talrotro.Util;
using Xunit;

public class ExcelAddressTests
{
    [Theory]
    [InlineData("[Book1.xlsx]Sheet1!$B$2", "Book1.xlsx", "Sheet1", "B2")]
    [InlineData("Sheet1!B2:D4", null, "Sheet1", "B2:D4")]
    [InlineData("'My Sheet'!B2", null, "My Sheet", "B2")]
    [InlineData("'[Bob''s Book.xlsx]It''s'!$AA$10", "Bob's Book.xlsx", "It's", "AA10")]
    [InlineData("B2", null, null, "B2")]
    public void ParsesBookSheetAndLocalAddress(string text, string book, string sheet, string local)
    {
        // In the quoted form, a doubled single quote stands for one quote in the book or sheet
        // name, and the dollar signs of absolute references do not appear in LocalAddress.
        var address = new ExcelAddress(text);

        Assert.True(ExcelAddress.IsAddressFormatValid(text));
        Assert.Equal(book, address.Book);
        Assert.Equal(sheet, address.Sheet);
        Assert.Equal(local, address.LocalAddress);
    }

    [Theory]
    [InlineData("IBM US Equity")]
    [InlineData("PX_LAST")]
    [InlineData("")]
    [InlineData(null)]
    [InlineData("B0")]
    [InlineData("XFE1")]
    [InlineData("Sheet1!")]
    public void RejectsTextThatIsNotAnAddress(string text)
    {
        // B0 fails because rows start at 1, and XFE1 because XFD is Excel's last column; a sheet
        // name with nothing after '!', empty text and null are rejected as well.
        Assert.False(ExcelAddress.IsAddressFormatValid(text));
    }

    [Fact]
    public void ResizeKeepsTheTopLeftCellAndNumbersCountFromZero()
    {
        var address = new ExcelAddress("[Book1.xlsx]Sheet1!$C$5:$E$9");

        var cell = address.Resize(1, 1);

        Assert.Equal("C", cell.Column);
        Assert.Equal("5", cell.Row);
        // ColumnNum and RowNum count from zero, so column C gives 2 and row 5 gives 4.
        Assert.Equal(2, cell.ColumnNum);
        Assert.Equal(4, cell.RowNum);
        Assert.Equal("C5", cell.LocalAddress);
        // Resize(3, 2) takes three rows and two columns from the top-left cell C5, giving C5:D7.
        Assert.Equal("C5:D7", address.Resize(3, 2).LocalAddress);
        Assert.Equal("[Book1.xlsx]Sheet1!C5", cell.ToString());
        // ToString wraps the book and sheet in single quotes when the sheet name holds a space,
        // and leaves out the dollar signs.
        Assert.Equal("'[Book1.xlsx]My Sheet'!B2", new ExcelAddress("'[Book1.xlsx]My Sheet'!$B$2").ToString());
    }
}
