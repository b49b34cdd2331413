using System;
using Microsoft.Office.Interop.Excel;

namespace Talrotro.Util.Excel
{
    public static class ExcelUtil
    {
        /// <summary>Writes the formula into the address's cells, in its book and sheet, else the active ones.</summary>
        public static void SetFormula(Application app, ExcelAddress address, string formula)
        {
            GetWorksheet(app, address).get_Range(address.LocalAddress).Formula = formula;
        }

        /// <summary>The value of the top-left cell that a reference names, on the worksheet unless the reference names another sheet or book.</summary>
        public static object Evaluate(Worksheet worksheet, string reference)
        {
            var address = new ExcelAddress(reference);
            var workbook = address.Book == null ? worksheet.Parent : worksheet.Parent.Application.Workbooks[address.Book];
            var sheet = address.Sheet == null ? worksheet : (Worksheet)workbook.Sheets[address.Sheet];
            return sheet.get_Range(address.Resize(1, 1).LocalAddress).Value;
        }

        internal static Worksheet GetWorksheet(Application app, ExcelAddress address)
        {
            var workbook = address.Book == null ? app.ActiveWorkbook : app.Workbooks[address.Book];
            var sheet = address.Sheet == null ? workbook.ActiveSheet : workbook.Sheets[address.Sheet];
            return sheet as Worksheet ?? throw new InvalidOperationException($"There is no worksheet for {address}.");
        }
    }
}
