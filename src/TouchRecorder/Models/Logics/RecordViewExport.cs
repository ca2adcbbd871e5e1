/*
 * Writes a given list of touch records to a new Excel workbook with one sheet. The sheet has a
 * header row of six column titles, then one row per record in list order, with columns sized to
 * fit their content. The file is saved to the requested path and only its file name is returned; a
 * blank path returns an unsuccessful response without writing anything.
 */
using System.Collections.Generic;
using System.IO;
using ClosedXML.Excel;
using TouchRecorder.Models.DbAccess;
using TouchRecorder.Models.Entities;
using TouchRecorder.Models.Interface;

namespace TouchRecorder.Models.Logics
{
    public class RecordViewExport
    {
        public struct Parameter
        {
            public string FilePath { get; set; }
            public List<TouchRecord> TouchRecords { get; set; }
        }

        public struct Result
        {
            public string OutputFileName { get; set; }
        }

        public IResponse DoProcess(IRequest _request)
        {
            IResponse response = new Response();

            var parameter = (Parameter)_request.Parameter;
            var resultParameter = new Result();

            if (string.IsNullOrWhiteSpace(parameter.FilePath))
            {
                return response;
            }

            //input
            string filePath = parameter.FilePath;
            // A path with no extension gets .xlsx appended, so a path ending in report is saved as
            // report.xlsx; a path that already has an extension is used as given.
            if (!Path.HasExtension(filePath))
            {
                filePath += ".xlsx";
            }

            //カラム出力
            var workbook = new XLWorkbook();
            var worksheet = workbook.Worksheets.Add("タッチ記録");
            // Row 1 holds the titles, so records start at row 2, and rowCount always points at the
            // next empty row.
            var rowCount = 1;
            worksheet.Cell(rowCount, 1).SetValue("タッチ日付");
            worksheet.Cell(rowCount, 2).SetValue("タッチ時刻");
            worksheet.Cell(rowCount, 3).SetValue("押したボタン");
            worksheet.Cell(rowCount, 4).SetValue("ユーザー番号");
            worksheet.Cell(rowCount, 5).SetValue("氏名");
            worksheet.Cell(rowCount, 6).SetValue("カード識別番号");
            rowCount++;

            foreach (var record in parameter.TouchRecords)
            {
                worksheet.Cell(rowCount, 1).SetValue(record.TouchDate);
                worksheet.Cell(rowCount, 2).SetValue(record.TouchTime);
                worksheet.Cell(rowCount, 3).SetValue(record.SelectedButton);
                worksheet.Cell(rowCount, 4).SetValue(record.UserNumber);
                worksheet.Cell(rowCount, 5).SetValue(record.UserName);
                worksheet.Cell(rowCount, 6).SetValue(record.FelicaId);
                rowCount++;
            }
            var columns = worksheet.ColumnsUsed();
            columns.AdjustToContents();

            // Only an IOException raised while writing the file becomes the export error. Any
            // other exception propagates to the caller.
            try
            {
                workbook.SaveAs(filePath);
            }
            catch (IOException)
            {
                response.Errors.Add(Error.RECORD_VIEW_EXPORT_FILE_OPEN_FAILED);
                return response;
            }

            resultParameter.OutputFileName = Path.GetFileName(filePath);
            response.Result = resultParameter;
            response.IsSucceed = true;
            return response;
        }
    }
}
