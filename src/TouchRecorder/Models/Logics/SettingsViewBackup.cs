/*
 * Backs up the database to a protected Excel workbook. The touch records, cards, settings and
 * users are each read in their own context, sorted by key, and passed to AddBackupSheet, which
 * adds one sheet per entity type. A blank path returns without writing anything. An IOException on
 * save is reported as an error rather than thrown.
 */
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using TouchRecorder.Models.DbAccess;
using TouchRecorder.Models.Entities;
using TouchRecorder.Models.Interface;

namespace TouchRecorder.Models.Logics
{
    public class SettingsViewBackup
    {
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
            var resultParameter = new Result();

            //input
            string filePath = parameter.FilePath;
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return response;
            }
            // As in the record export, a path without an extension gets .xlsx added.
            if (!Path.HasExtension(filePath))
            {
                filePath += ".xlsx";
            }

            var workbook = new XLWorkbook();
            //タッチ記録
            using (var db = new EfDbContext())
            {
                var touchRecords = db.TouchRecords
                           .OrderBy(x => x.TouchRecordId)
                           .ToList();
                // AddBackupSheet returns the same workbook it was given, so these assignments keep
                // a single instance that gains one sheet per call, in the order touch records,
                // cards, settings, users.
                workbook = AddBackupSheet(workbook, touchRecords);
            }
            //カード情報
            using (var db = new EfDbContext())
            {
                var felicas = db.Felicas
                           .OrderBy(x => x.FelicaId)
                           .ToList();
                workbook = AddBackupSheet(workbook, felicas);
            }
            //システム設定
            using (var db = new EfDbContext())
            {
                var setting = db.Settings
                           .OrderBy(x => x.SettingId)
                           .ToList();
                workbook = AddBackupSheet(workbook, setting);
            }
            //ユーザ情報
            using (var db = new EfDbContext())
            {
                var users = db.Users
                           .OrderBy(x => x.UserId)
                           .ToList();
                workbook = AddBackupSheet(workbook, users);
            }
            //バックアップ用にブックを保護
            workbook.Protect("pswd");

            try
            {
                workbook.SaveAs(filePath);
            }
            catch (IOException)
            {
                response.Errors.Add(Error.SETTINGS_VIEW_BACKUP_FILE_OPEN_FAILED);
                return response;
            }

            resultParameter.OutputFileName = Path.GetFileName(filePath);
            response.Result = resultParameter;
            response.IsSucceed = true;
            return response;
        }

        /// <summary>
        /// Writes one sheet named after T's type name. Its header row lists T's property names in
        /// TypeDescriptor order, with one row per entity beneath it.
        /// </summary>
        private XLWorkbook AddBackupSheet<T>(XLWorkbook _workbook, List<T> _entities)
        {
            var properties = TypeDescriptor.GetProperties(typeof(T));

            var worksheet = _workbook.Worksheets.Add(_entities.GetType().GetGenericArguments().Single().Name);

            //ヘッダ
            var rowCount = 1;
            var colCount = 1;
            foreach (PropertyDescriptor property in properties)
            {
                worksheet.Cell(rowCount, colCount).SetValue(property.Name);
                colCount++;
            }
            rowCount++;

            //データ
            foreach (T entity in _entities)
            {
                var colCount2 = 1;
                foreach (PropertyDescriptor property in properties)
                {
                    // Every value is written as a string via Convert.ToString, so numbers, dates
                    // and times lose their cell type, and a null property becomes an empty cell.
                    worksheet.Cell(rowCount, colCount2).SetValue(Convert.ToString(property.GetValue(entity)));
                    colCount2++;
                }
                rowCount++;
            }

            //1列目を非表示
            worksheet.Column(1).Hide();

            // The first column is hidden rather than removed, so its values stay in the file. The
            // sheet is then locked, and DoProcess also protects the whole workbook before saving.
            worksheet.Protect("pswd");
            return _workbook;
        }
    }
}
