/*
 * Reads the text of a worksheet block, found through ExcelUtil.GetWorksheet, keeping at most the
 * size limit of rows and of columns and dropping cells whose text is empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Office.Interop.Excel;

namespace Talrotro.Util.Excel
{
    /// <summary>Reads the values of a range, at most maxSize rows by maxSize columns.</summary>
    public class ExcelCellContentList
    {
        private readonly Application _app;
        private readonly int _maxSize;

        public ExcelCellContentList(Application app, int maxSize)
        {
            _app = app;
            _maxSize = maxSize;
        }

        /// <summary>The non-empty values of the range, row by row.</summary>
        public List<string> GetValues(ExcelAddress address)
        {
            var worksheet = ExcelUtil.GetWorksheet(_app, address);
            var values = new List<string>();
            // A limit of 0 or less gives an empty list; for a 5-row range with a limit of 3, only
            // rows 0 to 2 are read.
            for (int row = 0; row < Math.Min(address.RowCount, _maxSize); row++)
            {
                for (int column = 0; column < Math.Min(address.ColumnCount, _maxSize); column++)
                {
                    // RowNum and ColumnNum count from 0 and Cells from 1, hence the +1: for B2
                    // (RowNum 1, ColumnNum 1), row 0 and column 0 read Cells[2, 2].
                    string value = Convert.ToString(worksheet.Cells[address.RowNum + row + 1, address.ColumnNum + column + 1].Value, CultureInfo.InvariantCulture);
                    if (!string.IsNullOrEmpty(value))
                    {
                        values.Add(value);
                    }
                }
            }
            return values;
        }
    }
}
