/*
 * Restores the whole database from an .xlsx backup. DoProcess checks the extension, then has
 * ReadXLWorkbook load the sheets named Felica, Setting, TouchRecord and User into lists, with
 * GetSheetNames and GetColumnHeaderList as helpers. It checks that each list exists and that the
 * user count fits the limit, then replaces the contents of all four tables inside one transaction.
 * Any failed check returns its errors before the database is touched.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Microsoft.EntityFrameworkCore;
using TouchRecorder.Models.DbAccess;
using TouchRecorder.Models.Entities;
using TouchRecorder.Models.Interface;

namespace TouchRecorder.Models.Logics
{
	public class SettingsViewRestore
	{
		#region ロジック

		/// <summary>
		/// A UserRegistrationMaxCount of zero or less turns off the user-count check.
		/// </summary>
		public struct Parameter
		{
			public string FilePath { get; set; }
			public int UserRegistrationMaxCount { get; set; }
		}

		public struct Result
		{
			public string RestoreFileName { get; set; }
		}

		/// <summary>
		/// Holds one list per sheet; a list stays null when its sheet is absent or empty, and
		/// DoProcess reports that as an invalid sheet name.
		/// </summary>
		private struct WorkFields
		{
			public List<Felica> Felicas { get; set; }
			public List<Setting> Settings { get; set; }
			public List<TouchRecord> TouchRecords { get; set; }
			public List<User> Users { get; set; }
		}

		public IResponse DoProcess(IRequest _request)
		{
			var parameter = (Parameter)_request.Parameter;
			IResponse response = new Response();
			var result = new Result();

			// ToLower makes the comparison case-insensitive, so .XLSX passes; a path with no
			// extension yields an empty string and is rejected.
			if (Path.GetExtension(parameter.FilePath).ToLower() != ".xlsx")
			{
				response.Errors.Add(Error.SETTINGS_VIEW_RESTORE_FILE_EXTENSION_NOT_SUPPORTED);
				return response;
			}

			WorkFields workFields;
			// IOException means the workbook could not be opened, and KeyNotFoundException comes
			// from a header name missing on a sheet. Other exceptions are not caught here, such as
			// one from a cell that cannot be read as a date.
			try { workFields = ReadXLWorkbook(parameter); }
			catch (IOException) { response.Errors.Add(Error.SETTINGS_VIEW_RESTORE_FILE_OPEN_FAILED); return response; }
			catch (KeyNotFoundException) { response.Errors.Add(Error.SETTINGS_VIEW_RESTORE_HEADER_COLUMN_NAME_INVALID); return response; }

			// シート名チェック
			if (workFields.Felicas == null) response.Errors.Add(Error.SETTINGS_VIEW_RESTORE_SHEET_NAME_INVALID);
			// Each missing sheet adds the same error, so the list can hold up to four identical
			// entries.
			if (workFields.Settings == null) response.Errors.Add(Error.SETTINGS_VIEW_RESTORE_SHEET_NAME_INVALID);
			if (workFields.TouchRecords == null) response.Errors.Add(Error.SETTINGS_VIEW_RESTORE_SHEET_NAME_INVALID);
			// The user limit is checked only when the User sheet was read. With a limit of 10, a
			// sheet holding 11 user rows is rejected, while one holding 10 passes.
			if (workFields.Users == null) response.Errors.Add(Error.SETTINGS_VIEW_RESTORE_SHEET_NAME_INVALID);
			else if (parameter.UserRegistrationMaxCount > 0 && workFields.Users.Count > parameter.UserRegistrationMaxCount)
			{
				response.Errors.Add(Error.SETTINGS_VIEW_RESTORE_USER_REGISTRATION_MAX_COUNT_OVER);
			}
			// All the checks run before this return, so the caller receives every error at once.
			if (response.Errors.Count > 0) return response;

			using (var context = new EfDbContext())
			using (var transaction = context.Database.BeginTransaction())
			{
				context.BackupRestoreMode = true;
				// Table names are built with the same "t_"/"m_" + nameof pattern as the entities'
				// [Table] attributes. Each table is saved on its own inside one transaction, so a
				// failure on a later table rolls the earlier ones back.
				context.Database.ExecuteSqlCommand("delete from t_" + nameof(TouchRecord));
				context.AddRange(workFields.TouchRecords);
				context.SaveChanges();
				context.Database.ExecuteSqlCommand("delete from m_" + nameof(Felica));
				context.AddRange(workFields.Felicas);
				context.SaveChanges();
				context.Database.ExecuteSqlCommand("delete from m_" + nameof(Setting));
				context.AddRange(workFields.Settings);
				context.SaveChanges();
				context.Database.ExecuteSqlCommand("delete from m_" + nameof(User));
				context.AddRange(workFields.Users);
				context.SaveChanges();
				transaction.Commit();
			}

			result.RestoreFileName = Path.GetFileName(parameter.FilePath);
			response.Result = result;
			response.IsSucceed = true;
			return response;
		}

		/// <summary>
		/// Opens the workbook and, for each sheet with a used range whose name matches one of the
		/// four entities, creates that entity's list. It then maps each data row to an entity,
		/// finding columns through the header names in row 1. These headers are property names such
		/// as FelicaId, not the display labels that UserViewExport writes.
		/// </summary>
		private WorkFields ReadXLWorkbook(Parameter _parameter)
		{
			var workFields = new WorkFields();
			using (var xlBook = new XLWorkbook(_parameter.FilePath))
			{
				var workSheetNames = GetSheetNames(xlBook);
				// Sheets with other names are still walked but add nothing; names must match
				// exactly, including case.
				foreach (var workSheetName in workSheetNames)
				{
					var xlSheet = xlBook.Worksheet(workSheetName);
					// An empty sheet is skipped entirely, so its list stays null.
					if (xlSheet.RangeUsed() != null)
					{
						if (workSheetName == nameof(Felica))
						{
							workFields.Felicas = new List<Felica>();
						}
						if (workSheetName == nameof(Setting))
						{
							workFields.Settings = new List<Setting>();
						}
						if (workSheetName == nameof(TouchRecord))
						{
							workFields.TouchRecords = new List<TouchRecord>();
						}
						if (workSheetName == nameof(User))
						{
							workFields.Users = new List<User>();
						}
						// DataRange leaves out the header row. A used range covering rows 1 to 11
						// gives 10, and the loop below then reads rows 2 through 11.
						var lastRowNum = xlSheet.RangeUsed().AsTable().DataRange.RowCount();

						var columnHeaderList = GetColumnHeaderList(xlSheet);

						// ヘッダー行を飛ばし、2行目からデータ取得
						for (var rowNum = 2; rowNum <= lastRowNum + 1; rowNum++)
						{
							if (workSheetName == nameof(Felica))
							{
								var rec = new Felica();
								// The indexer throws KeyNotFoundException when a header is
								// missing, and DoProcess reports that as an invalid header.
								rec.FelicaId = xlSheet.Cell(rowNum, columnHeaderList["FelicaId"]).GetString();
								// A row whose key cell is blank is skipped, which also drops
								// trailing empty rows; each sheet below follows the same rule.
								if (string.IsNullOrWhiteSpace(rec.FelicaId)) continue;
								rec.UserId = xlSheet.Cell(rowNum, columnHeaderList["UserId"]).GetString();
								rec.Memo = xlSheet.Cell(rowNum, columnHeaderList["Memo"]).GetString();
								// A cell that cannot be read as a date makes GetDateTime throw,
								// which ends the restore before anything is written to the
								// database.
								rec.CreateDateTime = xlSheet.Cell(rowNum, columnHeaderList["CreateDateTime"]).GetDateTime();
								rec.UpdateDateTime = xlSheet.Cell(rowNum, columnHeaderList["UpdateDateTime"]).GetDateTime();
								workFields.Felicas.Add(rec);
							}
							if (workSheetName == nameof(Setting))
							{
								var rec = new Setting();
								rec.SettingId = xlSheet.Cell(rowNum, columnHeaderList["SettingId"]).GetString();
								if (string.IsNullOrWhiteSpace(rec.SettingId)) continue;
								rec.Value = xlSheet.Cell(rowNum, columnHeaderList["Value"]).GetString();
								rec.CreateDateTime = xlSheet.Cell(rowNum, columnHeaderList["CreateDateTime"]).GetDateTime();
								rec.UpdateDateTime = xlSheet.Cell(rowNum, columnHeaderList["UpdateDateTime"]).GetDateTime();
								workFields.Settings.Add(rec);
							}
							if (workSheetName == nameof(TouchRecord))
							{
								var rec = new TouchRecord();
								rec.TouchRecordId = xlSheet.Cell(rowNum, columnHeaderList["TouchRecordId"]).GetString();
								if (string.IsNullOrWhiteSpace(rec.TouchRecordId)) continue;
								rec.TouchDate = xlSheet.Cell(rowNum, columnHeaderList["TouchDate"]).GetDateTime();
								rec.TouchTime = xlSheet.Cell(rowNum, columnHeaderList["TouchTime"]).GetTimeSpan();
								rec.SelectedButton = xlSheet.Cell(rowNum, columnHeaderList["SelectedButton"]).GetString();
								rec.UserNumber = xlSheet.Cell(rowNum, columnHeaderList["UserNumber"]).GetString();
								rec.UserName = xlSheet.Cell(rowNum, columnHeaderList["UserName"]).GetString();
								rec.FelicaId = xlSheet.Cell(rowNum, columnHeaderList["FelicaId"]).GetString();
								rec.CreateDateTime = xlSheet.Cell(rowNum, columnHeaderList["CreateDateTime"]).GetDateTime();
								rec.UpdateDateTime = xlSheet.Cell(rowNum, columnHeaderList["UpdateDateTime"]).GetDateTime();
								workFields.TouchRecords.Add(rec);
							}
							if (workSheetName == nameof(User))
							{
								var rec = new User();
								rec.UserId = xlSheet.Cell(rowNum, columnHeaderList["UserId"]).GetString();
								if (string.IsNullOrWhiteSpace(rec.UserId)) continue;
								rec.UserNumber = xlSheet.Cell(rowNum, columnHeaderList["UserNumber"]).GetString();
								rec.UserName = xlSheet.Cell(rowNum, columnHeaderList["UserName"]).GetString();
								rec.UserKana = xlSheet.Cell(rowNum, columnHeaderList["UserKana"]).GetString();
								rec.CreateDateTime = xlSheet.Cell(rowNum, columnHeaderList["CreateDateTime"]).GetDateTime();
								rec.UpdateDateTime = xlSheet.Cell(rowNum, columnHeaderList["UpdateDateTime"]).GetDateTime();
								workFields.Users.Add(rec);
							}
						}
					}
				}
			}
			return workFields;
		}

		/// <summary>
		/// シート名のリストを取得します。
		/// </summary>
		/// <param name="_xlBook"></param>
		/// <returns></returns>
		private List<string> GetSheetNames(XLWorkbook _xlBook)
		{
			var sheetNames = new List<string>();

			foreach (var sheet in _xlBook.Worksheets)
			{
				sheetNames.Add(sheet.Name);
			}

			return sheetNames;
		}

		/// <summary>
		/// 1行目のカラム名と位置をマッピングしたリストを取得します。
		/// </summary>
		/// <param name="_xlSheet"></param>
		/// <returns></returns>
		private Dictionary<string, int> GetColumnHeaderList(IXLWorksheet _xlSheet)
		{
			var list = new Dictionary<string, int>();

			if (_xlSheet.RangeUsed() == null) return list;

			// Scans row 1 from column 1 to the last used column. Blank header cells are skipped,
			// so their columns cannot be looked up.
			var lastColNum = _xlSheet.RangeUsed().LastCell().Address.ColumnNumber;

			for (int colNum = 1; colNum <= lastColNum; colNum++)
			{
				var columnName = _xlSheet.Cell(1, colNum).GetString();
				if (string.IsNullOrWhiteSpace(columnName)) continue;
				// A header repeated on the same sheet makes Add throw ArgumentException, which
				// DoProcess does not catch.
				list.Add(columnName, colNum);
			}
			return list;
		}
		#endregion
	}
}
