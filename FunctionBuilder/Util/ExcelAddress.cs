using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Talrotro.Util
{
    /// <summary>
    /// A cell or range address as Excel gives it ("[Book1.xlsx]Sheet1!$B$2",
    /// "'[Book1.xlsx]My Sheet'!$B$2:$D$4") or as users type it ("Sheet1!B2", "'My Sheet'!B2", "B2").
    /// Column and Row are those of the top-left cell; ColumnNum and RowNum count from 0.
    /// </summary>
    public class ExcelAddress
    {
        private const int MaxColumns = 16384;
        private const int MaxRows = 1048576;

        private static readonly Regex AddressPattern = new Regex(
            @"^(?:'(?:\[(?<book>[^\]]+)\])?(?<sheet>(?:[^']|'')+)'!|(?:\[(?<book>[^\]]+)\])?(?<sheet>[^'!\[\]:\s]+)!)?" +
            @"\$?(?<column>[A-Za-z]{1,3})\$?(?<row>\d{1,7})(?::\$?(?<lastColumn>[A-Za-z]{1,3})\$?(?<lastRow>\d{1,7}))?$");

        private readonly int _lastRowNum;
        private readonly int _lastColumnNum;

        public ExcelAddress(string address)
        {
            var match = Match(address) ?? throw new ArgumentException($"'{address}' is not an Excel address.", nameof(address));
            Book = match.Groups["book"].Success ? match.Groups["book"].Value.Replace("''", "'") : null;
            Sheet = match.Groups["sheet"].Success ? match.Groups["sheet"].Value.Replace("''", "'") : null;
            ColumnNum = ColumnNumber(match.Groups["column"].Value);
            RowNum = int.Parse(match.Groups["row"].Value, CultureInfo.InvariantCulture) - 1;
            _lastColumnNum = match.Groups["lastColumn"].Success ? ColumnNumber(match.Groups["lastColumn"].Value) : ColumnNum;
            _lastRowNum = match.Groups["lastRow"].Success ? int.Parse(match.Groups["lastRow"].Value, CultureInfo.InvariantCulture) - 1 : RowNum;
        }

        private ExcelAddress(string book, string sheet, int rowNum, int columnNum, int lastRowNum, int lastColumnNum)
        {
            Book = book;
            Sheet = sheet;
            RowNum = rowNum;
            ColumnNum = columnNum;
            _lastRowNum = lastRowNum;
            _lastColumnNum = lastColumnNum;
        }

        public string Book { get; }
        public string Sheet { get; }
        public int ColumnNum { get; }
        public int RowNum { get; }
        public int RowCount => _lastRowNum - RowNum + 1;
        public int ColumnCount => _lastColumnNum - ColumnNum + 1;

        /// <summary>The top-left cell's column letters, "B".</summary>
        public string Column => ColumnName(ColumnNum);

        /// <summary>The top-left cell's row number as written, "2".</summary>
        public string Row => (RowNum + 1).ToString(CultureInfo.InvariantCulture);

        /// <summary>The address without book and sheet, "B2" or "B2:D4".</summary>
        public string LocalAddress => Column + Row + (RowCount == 1 && ColumnCount == 1 ? string.Empty : ":" + ColumnName(_lastColumnNum) + (_lastRowNum + 1));

        /// <summary>The block of rows by columns whose top-left cell is this address's.</summary>
        public ExcelAddress Resize(int rows, int columns)
        {
            return new ExcelAddress(Book, Sheet, RowNum, ColumnNum, RowNum + rows - 1, ColumnNum + columns - 1);
        }

        /// <summary>"[Book1]Sheet1!B2"; the book and sheet are quoted as Excel needs ("'[Book1]My Sheet'!B2").</summary>
        public override string ToString()
        {
            if (Sheet == null)
            {
                return LocalAddress;
            }
            string prefix = (Book == null ? string.Empty : "[" + Book + "]") + Sheet;
            bool plain = Regex.IsMatch(Sheet, @"^[A-Za-z_][\w.]*$") && (Book == null || !Regex.IsMatch(Book, @"[\s']"));
            return (plain ? prefix : "'" + prefix.Replace("'", "''") + "'") + "!" + LocalAddress;
        }

        /// <summary>Whether text has the form of a cell or range address; the cells need not exist.</summary>
        public static bool IsAddressFormatValid(string address)
        {
            return Match(address) != null;
        }

        private static Match Match(string address)
        {
            var match = AddressPattern.Match(address?.Trim() ?? string.Empty);
            bool inSheet = match.Success && IsInSheet(match.Groups["column"], match.Groups["row"])
                           && (!match.Groups["lastColumn"].Success || IsInSheet(match.Groups["lastColumn"], match.Groups["lastRow"]));
            return inSheet ? match : null;
        }

        private static bool IsInSheet(Group column, Group row)
        {
            int rowNumber = int.Parse(row.Value, CultureInfo.InvariantCulture);
            return ColumnNumber(column.Value) < MaxColumns && rowNumber >= 1 && rowNumber <= MaxRows;
        }

        private static int ColumnNumber(string letters)
        {
            int number = 0;
            foreach (char letter in letters.ToUpperInvariant())
            {
                number = number * 26 + letter - 'A' + 1;
            }
            return number - 1;
        }

        private static string ColumnName(int columnNum)
        {
            string name = string.Empty;
            for (int column = columnNum + 1; column > 0; column = (column - 1) / 26)
            {
                name = (char)('A' + (column - 1) % 26) + name;
            }
            return name;
        }
    }
}
