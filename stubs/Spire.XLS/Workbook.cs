// Stands in for Spire.Xls's Workbook, Worksheet and cell range (only what ExcelHelper calls); the .xlsx
// work is handed on to ClosedXML. Rows and columns are 1-based.
namespace Spire.Xls
{
    using System.Collections.Generic;
    using ClosedXML.Excel;

    public class Workbook
    {
        private XLWorkbook book;

        public Workbook()
        {
            book = new XLWorkbook();
            book.AddWorksheet("Sheet1");
            Worksheets = new WorksheetsCollection(book);
        }

        public WorksheetsCollection Worksheets { get; private set; }

        public void LoadFromFile(string fileName)
        {
            XLWorkbook loaded = new XLWorkbook(fileName);
            book.Dispose();
            book = loaded;
            Worksheets = new WorksheetsCollection(book);
        }

        public void SaveToFile(string fileName)
        {
            book.SaveAs(fileName);
        }
    }

    public class WorksheetsCollection
    {
        private readonly List<Worksheet> sheets = new List<Worksheet>();

        internal WorksheetsCollection(XLWorkbook book)
        {
            foreach (IXLWorksheet sheet in book.Worksheets) sheets.Add(new Worksheet(sheet));
        }

        public Worksheet this[int index] { get { return sheets[index]; } }
    }

    public class Worksheet
    {
        private readonly IXLWorksheet sheet;

        internal Worksheet(IXLWorksheet sheet) { this.sheet = sheet; }

        /// <summary>Number of the last row holding a value; 0 for an empty sheet.</summary>
        public int LastRow
        {
            get { IXLRow row = sheet.LastRowUsed(); return row == null ? 0 : row.RowNumber(); }
        }

        /// <summary>Number of the last column holding a value; 0 for an empty sheet.</summary>
        public int LastColumn
        {
            get { IXLColumn column = sheet.LastColumnUsed(); return column == null ? 0 : column.ColumnNumber(); }
        }

        public CellRange this[int row, int column] { get { return new CellRange(sheet.Cell(row, column)); } }
    }

    public class CellRange
    {
        private readonly IXLCell cell;

        internal CellRange(IXLCell cell) { this.cell = cell; }

        /// <summary>The cell as shown; setting stores the string as text, an empty one clears the cell.</summary>
        public string Text
        {
            get { return cell.GetFormattedString(); }
            set
            {
                if (string.IsNullOrEmpty(value)) cell.Clear(XLClearOptions.Contents);
                else cell.SetValue(value);
            }
        }
    }
}
