/*
 * Imports users from the User sheet of an .xlsx file. A row whose UserId matches a stored user
 * updates that user's number, name and kana. Other rows with a non-blank name are inserted,
 * subject to the registration limit. Header names must match the User.DisplayName labels, as
 * written by UserViewExport.
 */
using System;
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
	public class UserViewImport
	{
		#region ロジック

		public struct Parameter
		{
			public string FilePath { get; set; }
			public int UserRegistrationMaxCount { get; set; }
		}

		public IResponse DoProcess(IRequest _request)
		{
			IResponse response = new Response();
			var parameter = (Parameter)_request.Parameter;

			var filePath = parameter.FilePath;
			// A blank path returns at once, without an error.
			if (string.IsNullOrWhiteSpace(filePath)) return response;

			if (Path.GetExtension(parameter.FilePath).ToLower() != ".xlsx")
			{
				response.Errors.Add(Error.USER_VIEW_IMPORT_FILE_EXTENSION_NOT_SUPPORTED);
				return response;
			}

			// 読込先データを格納するオブジェクト。
			var recs = new List<User>();

			DataSet ds;
			try { ds = XlsxReader.GetXLSheets(filePath); }
			catch(IOException) { response.Errors.Add(Error.USER_VIEW_IMPORT_FILE_OPEN_FAILED); return response; }

			if (!ds.Tables.Contains(nameof(User)))
			{
				response.Errors.Add(Error.USER_VIEW_IMPORT_SHEET_NAME_INVALID);
				return response;
			}
			var dt = UtilLib.ConvertTableFirstRowAsColumnName(ds.Tables[nameof(User)]);

			var cols = dt.Columns;
			// All four label columns must be present; extra columns are ignored.
			if (!cols.Contains(User.DisplayName.UserId) ||
				!cols.Contains(User.DisplayName.UserNumber) ||
				!cols.Contains(User.DisplayName.UserName) ||
				!cols.Contains(User.DisplayName.UserKana))
			{
				response.Errors.Add(Error.USER_VIEW_IMPORT_HEADER_COLUMN_NAME_INVALID);
				return response;
			}

			foreach (DataRow dr in dt.Rows)
			{
				var rec = new User();
				// Convert.ToString yields an empty string for DBNull values.
				rec.UserId = Convert.ToString(dr[User.DisplayName.UserId]);
				rec.UserNumber = Convert.ToString(dr[User.DisplayName.UserNumber]);
				rec.UserName = Convert.ToString(dr[User.DisplayName.UserName]);
				rec.UserKana = Convert.ToString(dr[User.DisplayName.UserKana]);
				recs.Add(rec);
			}

			using (var context = new EfDbContext())
			{
				foreach (var rec in recs)
				{
					var record = context.Users.Find(rec.UserId);
					if (record == null)
					{
						// A new row without a name is skipped silently, but an existing user is
						// updated even when the name cell is blank.
						if(string.IsNullOrWhiteSpace(rec.UserName)) continue;
						// Saving after each row keeps Count current. With a limit of 3, two stored
						// users and three new rows, the first row is added and the other two are
						// skipped with a single warning.
						if(parameter.UserRegistrationMaxCount > 0 && context.Users.Count() >= parameter.UserRegistrationMaxCount)
						{
							if (!response.Warnings.Contains(Warning.USER_VIEW_USER_REGISTRATION_MAX_COUNT_OVER))
							{
								response.Warnings.Add(Warning.USER_VIEW_USER_REGISTRATION_MAX_COUNT_OVER);
							}
							continue;
						}
						// A blank UserId gets a generated one; a non-blank ID not found in the
						// table is inserted as given.
						if (string.IsNullOrWhiteSpace(rec.UserId)) rec.UserId = EfDbContext.GenerateId();
						context.Add(rec);
					}
					else
					{
						record.UserNumber = rec.UserNumber;
						record.UserName = rec.UserName;
						record.UserKana = rec.UserKana;
					}
					context.SaveChanges();
				}
			}
			// IsSucceed is set even when rows were skipped because of the limit, so callers need
			// to check Warnings as well.
			response.IsSucceed = true;
			return response;
		}
		#endregion
	}
}
