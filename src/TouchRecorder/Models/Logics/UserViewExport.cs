/*
 * Writes every user to a new workbook whose single sheet, named User, is ordered by UserNumber
 * then UserId, with the display labels as its header row. After protection, the header cells and
 * the UserId cells are locked, while number, name and kana stay editable. UserViewImport reads
 * this layout back.
 */
using ClosedXML.Excel;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using TouchRecorder.Models.DbAccess;
using TouchRecorder.Models.Entities;
using TouchRecorder.Models.Interface;
using TouchRecorder.Utils;

namespace TouchRecorder.Models.Logics
{
	public class UserViewExport
	{
		#region ロジック

		public struct Parameter
		{
			public string FilePath { get; set; }
		}

		public struct Result
		{
			public string OutputFileName { get; set; }
		}

		public IResponse DoProcess(IRequest _request)
		{
			IResponse response = new Response();
			var parameter = (Parameter)_request.Parameter;
			var result = new Result();

			var filePath = parameter.FilePath;
			// A blank path returns at once, with no error and no result.
			if(string.IsNullOrWhiteSpace(filePath)) return response;

			// 拡張子が付いていなかったら付ける
			if(!Path.HasExtension(filePath)) filePath += ".xlsx";

			var users = new List<User>();
			using (var context = new EfDbContext())
			{
				users = context.Users.OrderBy(o => o.UserNumber).ThenBy(o => o.UserId).ToList();
			}

			var xlBook = new XLWorkbook();
			var xlSheet = xlBook.Worksheets.Add(nameof(User));
			int rowNum = 1;

			// The text format "@" stops values such as user numbers with leading zeros from being
			// turned into numbers. Unlocking every column first means that, once the sheet is
			// protected, only the cells locked below are read-only.
			xlSheet.Columns().Style.NumberFormat.SetFormat("@").Protection.SetLocked(false);

			xlSheet.Cell(rowNum, 1).SetValue(User.DisplayName.UserId).Style.Protection.SetLocked().Protection.SetHidden();
			xlSheet.Cell(rowNum, 2).SetValue(User.DisplayName.UserNumber).Style.Protection.SetLocked().Protection.SetHidden();
			xlSheet.Cell(rowNum, 3).SetValue(User.DisplayName.UserName).Style.Protection.SetLocked().Protection.SetHidden();
			xlSheet.Cell(rowNum, 4).SetValue(User.DisplayName.UserKana).Style.Protection.SetLocked().Protection.SetHidden();
			rowNum++;

			foreach (var row in users)
			{
				// The ID cell is locked because UserViewImport uses it to find the existing user
				// to update.
				xlSheet.Cell(rowNum, 1).SetValue(row.UserId).Style.Protection.SetLocked();
				xlSheet.Cell(rowNum, 2).SetValue(row.UserNumber);
				xlSheet.Cell(rowNum, 3).SetValue(row.UserName);
				xlSheet.Cell(rowNum, 4).SetValue(row.UserKana);
				rowNum++;
			}

			xlSheet.ColumnsUsed(XLCellsUsedOptions.AllContents | XLCellsUsedOptions.MergedRanges).AdjustToContents();

			// Under protection, rows may still be inserted, deleted, sorted and formatted, so
			// users can be added to or removed from the sheet.
			var xlSheetProtection = xlSheet.Protect();
			xlSheetProtection.AllowElement(XLSheetProtectionElements.InsertRows);
			xlSheetProtection.AllowElement(XLSheetProtectionElements.DeleteRows);
			xlSheetProtection.AllowElement(XLSheetProtectionElements.Sort);
			xlSheetProtection.AllowElement(XLSheetProtectionElements.FormatRows);
			xlSheetProtection.AllowElement(XLSheetProtectionElements.FormatColumns);
			xlSheetProtection.AllowElement(XLSheetProtectionElements.FormatCells);

			xlBook.Protect();
			// An IOException on save becomes an error response, and the workbook is disposed
			// either way.
			try { xlBook.SaveAs(filePath); }
			catch (IOException) { response.Errors.Add(Error.USER_VIEW_EXPORT_FILE_OPEN_FAILED); return response; }
			finally { xlBook.Dispose(); }

			result.OutputFileName = Path.GetFileName(filePath);
			response.Result = result;
			response.IsSucceed = true;
			return response;
		}
		#endregion
	}
}
