// Stand-in for Microsoft.Office.Interop.Excel and for GarneLix.Excel.HostExcelApp, which finds
// the running Excel by its moniker. Excel is a host program, so this is a plain
// in-memory workbook model with the members the host calls. Cells keep formulas and values;
// nothing is calculated. A formula whose parentheses or quotes don't balance is rejected, as
// Excel rejects it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlReferenceStyle
    {
        xlA1 = 1,
    }

    public class Application
    {
        private static readonly Dictionary<string, Application> Running = new Dictionary<string, Application>();

        /// <summary>Starts an Excel stand-in and registers it as running under the moniker.</summary>
        public Application(string moniker)
        {
            Workbooks = new Workbooks(this);
            lock (Running)
            {
                Running[moniker] = this;
            }
        }

        internal static Application FromMoniker(string moniker)
        {
            lock (Running)
            {
                return moniker != null && Running.TryGetValue(moniker, out var app) ? app : null;
            }
        }

        public Workbooks Workbooks { get; }
        public Workbook ActiveWorkbook { get; internal set; }
        public object ActiveSheet => ActiveWorkbook?.ActiveSheet;
        public object Selection { get; internal set; }
        public Names Names => ActiveWorkbook?.Names;
        /// <summary>
        /// Settable in this stub; Excel's Application.Hwnd is read-only.
        /// </summary>
        public int Hwnd { get; set; }
        public bool ScreenUpdating { get; set; } = true;
        public List<string> SentKeys { get; } = new List<string>();

        public void SendKeys(string keys)
        {
            // Keys are only recorded here; Excel sends them as keystrokes to the active window.
            SentKeys.Add(keys);
        }
    }

    public class Workbooks : IEnumerable<Workbook>
    {
        private readonly Application _application;
        private readonly List<Workbook> _books = new List<Workbook>();

        internal Workbooks(Application application)
        {
            _application = application;
        }

        public int Count => _books.Count;

        public Workbook this[string name] => _books.FirstOrDefault(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase))
                                             ?? throw new COMException($"No workbook named {name}.");

        public Workbook Add(string name)
        {
            // Excel's Workbooks.Add takes a template, not a name; here the argument becomes the
            // book's Name.
            var book = new Workbook(_application, name);
            _books.Add(book);
            _application.ActiveWorkbook = book;
            return book;
        }

        public IEnumerator<Workbook> GetEnumerator() => _books.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Workbook
    {
        internal Workbook(Application application, string name)
        {
            Application = application;
            Name = name;
            // A new book starts with no sheets in this stub, whereas Excel creates each new book
            // with at least one worksheet.
            Sheets = new Sheets(this);
        }

        public Application Application { get; }
        public string Name { get; }
        public Sheets Sheets { get; }
        public Names Names { get; } = new Names();
        public object ActiveSheet { get; internal set; }
    }

    public class Sheets : IEnumerable<Worksheet>
    {
        private readonly Workbook _book;
        private readonly List<Worksheet> _sheets = new List<Worksheet>();

        internal Sheets(Workbook book)
        {
            _book = book;
        }

        public int Count => _sheets.Count;

        public object this[string name] => _sheets.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase))
                                           ?? throw new COMException($"No sheet named {name}.");

        public Worksheet Add(string name)
        {
            var sheet = new Worksheet(_book, name);
            _sheets.Add(sheet);
            // An added sheet becomes active here only if the book has none active; Excel activates
            // each sheet it adds.
            _book.ActiveSheet = _book.ActiveSheet ?? sheet;
            return sheet;
        }

        public IEnumerator<Worksheet> GetEnumerator() => _sheets.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Worksheet
    {
        internal readonly Dictionary<Tuple<int, int>, Cell> CellStore = new Dictionary<Tuple<int, int>, Cell>();

        internal Worksheet(Workbook book, string name)
        {
            Parent = book;
            Name = name;
        }

        public Workbook Parent { get; }
        public string Name { get; }

        /// <summary>Range[cell1, cell2]: the block between two cells or addresses.</summary>
        public RangeIndexer Range => new RangeIndexer(this);

        /// <summary>Cells[row, column], counted from 1.</summary>
        public Range Cells => new Range(this, 1, 1, 1, 1);

        public Range get_Range(object cell1, object cell2 = null)
        {
            var first = ToRange(cell1);
            var last = cell2 == null ? first : ToRange(cell2);
            return new Range(this, first.Row, first.Column, last.LastRow, last.LastColumn);
        }

        public void Activate()
        {
            Parent.ActiveSheet = this;
            Parent.Application.ActiveWorkbook = Parent;
        }

        private Range ToRange(object cell)
        {
            if (cell is Range range)
            {
                return range;
            }
            // Only plain A1 addresses are read here; Excel's Range also accepts defined names and
            // sheet-qualified references.
            var match = Regex.Match(Convert.ToString(cell, CultureInfo.InvariantCulture) ?? string.Empty,
                @"^\$?([A-Za-z]{1,3})\$?(\d+)(?::\$?([A-Za-z]{1,3})\$?(\d+))?$");
            if (!match.Success)
            {
                throw new COMException($"'{cell}' is not a cell address.");
            }
            int row = int.Parse(match.Groups[2].Value), column = ColumnNumber(match.Groups[1].Value);
            return match.Groups[3].Success
                ? new Range(this, row, column, int.Parse(match.Groups[4].Value), ColumnNumber(match.Groups[3].Value))
                : new Range(this, row, column, row, column);
        }

        private static int ColumnNumber(string letters)
        {
            return letters.ToUpperInvariant().Aggregate(0, (n, c) => n * 26 + c - 'A' + 1);
        }
    }

    public class RangeIndexer
    {
        private readonly Worksheet _sheet;

        internal RangeIndexer(Worksheet sheet)
        {
            _sheet = sheet;
        }

        public Range this[object cell1, object cell2 = null] => _sheet.get_Range(cell1, cell2);
    }

    internal class Cell
    {
        public string Formula = string.Empty;
        public object Value;
    }

    public class Range
    {
        internal Range(Worksheet sheet, int row, int column, int lastRow, int lastColumn)
        {
            Worksheet = sheet;
            Row = row;
            Column = column;
            LastRow = lastRow;
            LastColumn = lastColumn;
        }

        public Worksheet Worksheet { get; }
        public int Row { get; }
        public int Column { get; }
        internal int LastRow { get; }
        internal int LastColumn { get; }

        /// <summary>The cell at row and column counted from 1 within this range.</summary>
        public Range this[int row, int column] => new Range(Worksheet, Row + row - 1, Column + column - 1, Row + row - 1, Column + column - 1);

        /// <summary>The formula of the top-left cell; setting it sets every cell of the range.</summary>
        public object Formula
        {
            // A block gives only its top-left cell's formula here; Excel gives a two-dimensional
            // array for a block of several cells.
            get => TopLeft?.Formula ?? string.Empty;
            set
            {
                var text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
                // Only unbalanced parentheses or quotes are rejected here; Excel also rejects
                // formulas that are malformed in other ways.
                if (text.StartsWith("=") && !IsBalanced(text))
                {
                    throw new COMException("Excel rejected the formula: " + text);
                }
                ForEachCell(cell =>
                {
                    cell.Formula = text;
                    // Setting a formula leaves the cell's Value as it was in this stub, unlike
                    // Excel, which calculates the value.
                    if (!text.StartsWith("="))
                    {
                        cell.Value = text.Length == 0 ? null : text;
                    }
                });
            }
        }

        /// <summary>The value of the top-left cell; setting it sets every cell of the range.</summary>
        public object Value
        {
            // A block gives only its top-left cell's value here; Excel returns a two-dimensional
            // array for several cells.
            get => TopLeft?.Value;
            set => ForEachCell(cell =>
            {
                cell.Value = value;
                cell.Formula = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
            });
        }

        public void Select()
        {
            Worksheet.Activate();
            Worksheet.Parent.Application.Selection = this;
        }

        public void Activate()
        {
            Select();
        }

        public string get_Address(object RowAbsolute, object ColumnAbsolute, XlReferenceStyle ReferenceStyle, object External)
        {
            string rowMark = RowAbsolute as bool? == false ? string.Empty : "$";
            string columnMark = ColumnAbsolute as bool? == false ? string.Empty : "$";
            string address = columnMark + ColumnName(Column) + rowMark + Row;
            if (LastRow != Row || LastColumn != Column)
            {
                address += ":" + columnMark + ColumnName(LastColumn) + rowMark + LastRow;
            }
            if (External as bool? != true)
            {
                return address;
            }
            string prefix = "[" + Worksheet.Parent.Name + "]" + Worksheet.Name;
            return (Regex.IsMatch(prefix, @"^\[[^\]\s']+\][A-Za-z0-9_.]+$") ? prefix : "'" + prefix.Replace("'", "''") + "'") + "!" + address;
        }

        private Cell TopLeft => Worksheet.CellStore.TryGetValue(Tuple.Create(Row, Column), out var cell) ? cell : null;

        private void ForEachCell(Action<Cell> action)
        {
            for (int row = Row; row <= LastRow; row++)
            {
                for (int column = Column; column <= LastColumn; column++)
                {
                    var key = Tuple.Create(row, column);
                    if (!Worksheet.CellStore.TryGetValue(key, out var cell))
                    {
                        Worksheet.CellStore[key] = cell = new Cell();
                    }
                    action(cell);
                }
            }
        }

        private static bool IsBalanced(string formula)
        {
            int depth = 0;
            bool inQuotes = false;
            foreach (char c in formula)
            {
                if (c == '"')
                {
                    inQuotes = !inQuotes;
                }
                else if (!inQuotes && c == '(')
                {
                    depth++;
                }
                else if (!inQuotes && c == ')' && --depth < 0)
                {
                    return false;
                }
            }
            return depth == 0 && !inQuotes;
        }

        private static string ColumnName(int column)
        {
            string name = string.Empty;
            for (; column > 0; column = (column - 1) / 26)
            {
                name = (char)('A' + (column - 1) % 26) + name;
            }
            return name;
        }
    }

    public class Names : IEnumerable<Name>
    {
        private readonly List<Name> _names = new List<Name>();

        public Name Add(string name, string refersTo)
        {
            var added = new WorkbookName { Name = name, Value = refersTo };
            // A name added twice is kept twice here; Excel's Names.Add redefines the existing
            // name.
            _names.Add(added);
            return added;
        }

        public IEnumerator<Name> GetEnumerator() => _names.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface Name
    {
        string Name { get; }

        /// <summary>What the name refers to, with a leading '=', as Excel gives it.</summary>
        string Value { get; }
    }

    internal class WorkbookName : Name
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}

namespace GarneLix.Excel
{
    using Microsoft.Office.Interop.Excel;

    /// <summary>Stand-in for GarneLix's access to the running Excel (outside code).</summary>
    public static class HostExcelApp
    {
        /// <summary>Runs the action on the Excel registered under the moniker.</summary>
        public static void RentExcelInstance(string moniker, System.Action<Application> action)
        {
            var app = Application.FromMoniker(moniker) ?? throw new System.InvalidOperationException($"No running Excel under the moniker '{moniker}'.");
            action(app);
        }
    }
}
