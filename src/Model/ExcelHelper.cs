/*
 * Wraps one Spire.Xls workbook file and its first worksheet for reading and writing cell text. The
 * constructor either loads an existing file or builds a default grid of column pairs and saves it
 * at once; the indexer and AddOneStr then change the sheet in memory until Save writes it back
 * under the same file name.
 */
namespace SolteZo.Model
{
    using System.IO;
    using System.Text;
    using SolteZo.Language;
    using SolteZo.ViewModel;
    using Spire.Xls;

    public class ExcelHelper
    {
        Workbook workbook;
        Worksheet sheet;
        string fileName;
        public int LastRow
        {
            get
            {
                //Excel2013 104万多行 16384列
                //Excel2007 104万多行 16384列
                //Excel2003 6万多行 256列
                if (sheet.LastRow == 65536)
                {//excel2003的超出行和列的问题
                    // A reported last row of 65536 is read as an empty sheet, so callers get 0
                    // rather than the format's row limit.
                    return 0;
                }
                else
                {
                    return sheet.LastRow;
                }
            }
        }
        public int LastColumn
        {
            get
            {
                //Excel2013 104万多行 16384列
                //Excel2007 104万多行 16384列
                //Excel2003 6万多行 256列
                if (sheet.LastColumn == 256)
                {//excel2003的超出行和列的问题
                    return 0;
                }
                else
                {
                    return sheet.LastColumn;
                }
            }
        }
        public ExcelHelper(string filename)
        {
            workbook = new Workbook();
            fileName = filename;
            if (File.Exists(filename))
            {
                workbook.LoadFromFile(filename);
                sheet = workbook.Worksheets[0];
            }
            else
            {
                sheet = workbook.Worksheets[0];
                // Curve headers go in row 1 of the even columns, e.g. with a CurveCount of 3,
                // column 2 gets "curve1" and column 4 gets "curve2".
                for (int i = 1; i < SegmentControlViewModel.CurveCount; i++)
                {
                    AddOneStr(i * 2, 1, LanguageService.GetString("curve") + i.ToString());
                }
                // Each odd column i gets the indices 1 to 64 in rows 2 to 65, and column i+1 gets
                // DefaultValue beside them; the same CurveCount of 3 fills columns 1 to 4.
                for (int i = 1; i < SegmentControlViewModel.CurveCount * 2 - 1; i += 2)
                {
                    for (int j = 2; j < 64 + 2; j++)
                    {
                        AddOneStr(i, j, (j - 1).ToString());
                        AddOneStr(i + 1, j, SegmentControlViewModel.DefaultValue.ToString());
                    }
                }
                Save();
            }
        }
        /// <summary>
        /// Takes the column before the row, the reverse of the indexer below.
        /// </summary>
        public void AddOneStr(int col, int row, string content)
        {
            sheet[row, col].Text = content;
        }
        public string this[int row, int col]
        {
            get { return sheet[row, col].Text; }
            set { sheet[row, col].Text = value; }
        }
        public void Save()
        {
            workbook.SaveToFile(fileName);
        }
    }
}
