/*
 * Loads every sheet of an Excel file into a DataSet, with one DataTable per sheet named after it,
 * in workbook order. The file is opened once to collect the sheet names and again to read each
 * sheet's used range. Every cell is turned into a string, so all DataTable columns hold text.
 */
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace TouchRecorder.Utils
{
    public class XlsxReader
    {
        public static DataSet GetXLSheets(string _fileName)
        {
            List<string> sheetNames = GetSheetNames(_fileName);
            var ds = new DataSet();

            using (var wb = new XLWorkbook(_fileName))
            {
                foreach (string sheetName in sheetNames)
                {
                    var dt = GetXLSheet(wb.Worksheet(sheetName));
                    ds.Tables.Add(dt);
                }
            }

            return ds;
        }

        ///<summary>
        /// Get SheetName 
        ///</summary>
        private static List<string> GetSheetNames(string _fileName)
        {
            var sheetNames = new List<string>();
            using (var wb = new XLWorkbook(_fileName))
            {
                foreach (IXLWorksheet sheet in wb.Worksheets)
                {
                    sheetNames.Add(sheet.Name);
                }
            }
            return sheetNames;
        }

        ///<summary>
        /// Get DataTable 
        ///</summary>
        private static DataTable GetXLSheet(IXLWorksheet _xlSheet)
        {
            var dt = new DataTable(_xlSheet.Name);

            //empty check 
            if (_xlSheet.RangeUsed() == null)
            {
                // A sheet with no used cells yields a table that has its name but no columns and
                // no rows.
                return dt;
            }

            // AsTable treats the first used row as a header, so DataRange leaves it out. For
            // example, a used range of 3 rows by 2 columns gives rowCount 2 and columnCount 2.
            IXLTable table = _xlSheet.RangeUsed().AsTable();

            int rowCount = table.DataRange.RowCount();
            int columnCount = table.DataRange.ColumnCount();

            //column 
            for (var c = 1; c <= columnCount; c++)
            {
                // The columns are added without names, so DataTable gives them default names and
                // the sheet's header text is not used for them.
                dt.Columns.Add(new DataColumn());
            }

            //read cell 
            for (var xlR = 1; xlR <= rowCount + 1; xlR++)
            {
                // The loop runs to rowCount + 1 because table.Cell counts from the header row, so
                // the header is read too. In the 3-by-2 example, xlR runs from 1 to 3 and the
                // header text becomes the first DataRow.
                var dr = dt.NewRow();

                //column 
                for (var xlC = 1; xlC <= columnCount; xlC++)
                {
                    IXLCell xlCell = table.Cell(xlR, xlC);

                    var val = string.Empty;

                    //check open xml value type 
                    switch (xlCell.DataType)
                    {
                        //number value 
                        case XLDataType.Number:

                            val = xlCell.GetFormattedString();

                            break;

                        case XLDataType.Boolean:

                            val = xlCell.GetFormattedString();

                            break;

                        //Date Value 
                        case XLDataType.DateTime:

                            // DateTime text comes from ToString in the current culture, not from
                            // the cell's display format, which is what numbers and booleans use.
                            val = xlCell.GetDateTime().ToString();

                            break;

                        case XLDataType.TimeSpan:

                            val = xlCell.GetTimeSpan().ToString();

                            break;

                        default:

                            val = xlCell.GetString();

                            break;
                    }
                    dr[xlC - 1] = val;
                }

                dt.Rows.Add(dr);
            }
            return dt;
        }

    }
}
