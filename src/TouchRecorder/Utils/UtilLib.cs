/*
 * Turns a table read with a header row into a table with named columns, dropping the header row
 * from the data.
 */
using System;
using System.Data;

namespace TouchRecorder.Utils
{
    public static class UtilLib
    {
        /// <summary>
        /// 1行目の値を列名にして、2行目以降を行にしたテーブルを返します。
        /// </summary>
        public static DataTable ConvertTableFirstRowAsColumnName(DataTable _table)
        {
            var dt = new DataTable(_table.TableName);
            // An empty input gives an empty table with no columns.
            if (_table.Rows.Count == 0) return dt;

            foreach (var name in _table.Rows[0].ItemArray)
            {
                dt.Columns.Add(Convert.ToString(name));
            }
            for (var rowNum = 1; rowNum < _table.Rows.Count; rowNum++)
            {
                // For example, rows ["No","Name"],["1","A"] give columns No and Name with a single
                // row ("1","A").
                dt.Rows.Add(_table.Rows[rowNum].ItemArray);
            }
            return dt;
        }
    }
}
