/*
 * Tests SettingsViewModel's saving of button captions, and its backup and restore of the touch
 * record, card, setting and user tables through an Excel workbook. StoreDataAndBackUp fills those
 * tables through the model's logic classes: captions, one user, one card linked to that user and
 * one tap. It then writes the backup. Snapshot renders every row as text, so the database can be
 * compared before and after a restore. TestConfirmation is preset with Confirmed = true so a
 * restore goes ahead without a dialog; one test sets it to false to cancel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Prism.Interactivity.InteractionRequest;
using TouchRecorder.Models.DbAccess;
using TouchRecorder.Models.Entities;
using TouchRecorder.Models.Logics;
using TouchRecorder.ViewModels;
using Xunit;

namespace TouchRecorder.Tests
{
    public class SettingsViewModelTests : DatabaseTest
    {
        private readonly SettingsViewModel _viewModel = new SettingsViewModel { TestConfirmation = new Confirmation { Confirmed = true } };
        private readonly List<INotification> _notifications = new List<INotification>();
        /// <summary>
        /// A GUID in the file name keeps each test's backup in the temp folder separate from any
        /// other.
        /// </summary>
        private readonly string _backup = Path.Combine(Path.GetTempPath(), "backup-" + Guid.NewGuid().ToString("N") + ".xlsx");

        public SettingsViewModelTests()
        {
            _viewModel.MetroNotification.Raised += (_, e) => _notifications.Add(e.Context);
            _viewModel.OnNavigatedTo(NavigationTo("SettingsView"));
        }

        private void SaveCaptions(string enter, string leave)
        {
            _viewModel.ButtonNameEnter.Value = enter;
            _viewModel.ButtonNameLeave.Value = leave;
            // SaveButtonNameClick is run with a plain Execute, unlike the backup and restore
            // commands, which are awaited.
            _viewModel.SaveButtonNameClick.Execute();
        }

        private async Task StoreDataAndBackUp()
        {
            SaveCaptions("出勤", "退勤");
            new UserViewAddUser().DoProcess(new Request { Parameter = new UserViewAddUser.Parameter { UserNumber = "001", UserName = "山田", UserKana = "やまだ" } });
            // Single() expects exactly one user, since the database starts empty and only one user
            // has been added.
            var userId = CommonUser.SearchAllUser().Single().UserId;
            new CardViewAdd().DoProcess(new Request { Parameter = new CardViewAdd.Parameter { FelicaId = CardIdm, UserId = userId, Memo = "メモ" } });
            // MainViewRecordTouchTime stores a tap for the given IDm directly, without going
            // through the card reader.
            new MainViewRecordTouchTime().DoProcess(new Request { Parameter = new MainViewRecordTouchTime.Parameter { FelicaIdm = CardIdm, ButtonName = "出勤" } });

            _viewModel.BackupFilePath.Value = _backup;
            await _viewModel.BackupClick.ExecuteAsync();
        }

        private async Task Restore(string path)
        {
            _viewModel.RestoreFilePath.Value = path;
            await _viewModel.RestoreClick.ExecuteAsync();
        }

        /// <summary>
        /// Timestamps are cut to whole seconds, so a sub-second difference between the stored and
        /// the restored times does not count as a change.
        /// </summary>
        private static string Seconds(DateTime value) => value.ToString("yyyy-MM-dd HH:mm:ss");

        /// <summary>All four tables as text, timestamps to the second.</summary>
        private static string[] Snapshot()
        {
            using (var db = new EfDbContext())
            {
                // Only the settings are sorted explicitly; the other tables are listed in the
                // order the query returns them.
                return db.TouchRecords.ToList().Select(x => string.Join("|", x.TouchRecordId, Seconds(x.TouchDate), x.TouchTime, x.SelectedButton, x.UserNumber, x.UserName, x.FelicaId, Seconds(x.CreateDateTime), Seconds(x.UpdateDateTime)))
                    .Concat(db.Felicas.ToList().Select(x => string.Join("|", x.FelicaId, x.UserId, x.Memo, Seconds(x.CreateDateTime), Seconds(x.UpdateDateTime))))
                    .Concat(db.Settings.OrderBy(x => x.SettingId).ToList().Select(x => string.Join("|", x.SettingId, x.Value, Seconds(x.CreateDateTime), Seconds(x.UpdateDateTime))))
                    .Concat(db.Users.ToList().Select(x => string.Join("|", x.UserId, x.UserNumber, x.UserName, x.UserKana, Seconds(x.CreateDateTime), Seconds(x.UpdateDateTime))))
                    .ToArray();
            }
        }

        [Fact]
        public void SaveButtonName_StoresTheCaptions_WhichTheMainScreenShows()
        {
            SaveCaptions("出勤", "退勤");

            var mainViewModel = new MainViewModel();
            mainViewModel.OnNavigatedTo(NavigationTo("MainView"));

            Assert.Equal("出勤", mainViewModel.ButtonNameEnter.Value);
            Assert.Equal("退勤", mainViewModel.ButtonNameLeave.Value);
        }

        [Fact]
        public async Task BackupThenRestore_BringsAllFourTablesBack()
        {
            await StoreDataAndBackUp();
            var before = Snapshot();
            // With one tap, one card and one user stored, the remaining two rows are settings.
            Assert.Equal(5, before.Length);

            // Each of the four tables is changed before the restore: the captions, a deleted card,
            // an added user and another tap.
            SaveCaptions("入", "出");
            CommonFelica.Delete(CardIdm);
            new UserViewAddUser().DoProcess(new Request { Parameter = new UserViewAddUser.Parameter { UserName = "佐藤" } });
            new MainViewRecordTouchTime().DoProcess(new Request { Parameter = new MainViewRecordTouchTime.Parameter { FelicaIdm = "OTHER", ButtonName = "入" } });
            Assert.NotEqual(before, Snapshot());

            await Restore(_backup);

            // Every row comes back the same, including ids and timestamps to the second, and the
            // view model shows the restored caption.
            Assert.Equal(before, Snapshot());
            Assert.Equal("出勤", _viewModel.ButtonNameEnter.Value);
            Assert.Equal("データ復元処理が完了しました", _notifications.Last().Title);
            File.Delete(_backup);
        }

        [Fact]
        public async Task Restore_RejectsBadFilesAndACancelledRestore_LeavingTheDataUntouched()
        {
            await StoreDataAndBackUp();
            var missingSheet = _backup.Replace(".xlsx", "-missing.xlsx");
            var tooManyUsers = _backup.Replace(".xlsx", "-users.xlsx");
            var duplicateUser = _backup.Replace(".xlsx", "-duplicate.xlsx");
            using (var book = new XLWorkbook(_backup))
            {
                // This copy lacks the Setting sheet.
                book.Worksheet(nameof(Setting)).Delete();
                book.SaveAs(missingSheet);
            }
            using (var book = new XLWorkbook(_backup))
            {
                var sheet = book.Worksheet(nameof(User));
                // Row 2 plus copies in rows 3 to 42 gives 41 users, one more than the limit of 40;
                // ids U3 to U42 keep each copy distinct.
                for (var row = 3; row <= 42; row++)
                {
                    sheet.Row(2).CopyTo(sheet.Row(row));
                    sheet.Cell(row, 1).SetValue("U" + row);
                }
                book.SaveAs(tooManyUsers);
            }
            using (var book = new XLWorkbook(_backup))
            {
                // The User sheet is restored last, after the other three tables.
                var sheet = book.Worksheet(nameof(User));
                sheet.Row(2).CopyTo(sheet.Row(3));
                book.SaveAs(duplicateUser);
            }
            SaveCaptions("入", "出");
            var before = Snapshot();
            _notifications.Clear();

            // The .csv file is never created, so the rejection is expected to come from the
            // extension check.
            await Restore(Path.ChangeExtension(_backup, ".csv"));
            await Restore(missingSheet);
            await Restore(tooManyUsers);
            // Record.ExceptionAsync catches anything the duplicate-user restore throws; the only
            // check on it is the final snapshot, so tables restored before the User sheet must not
            // stay changed.
            await Record.ExceptionAsync(() => Restore(duplicateUser));
            _viewModel.TestConfirmation = new Confirmation { Confirmed = false };
            await Restore(_backup);

            Assert.Equal(before, Snapshot());
            // Three notifications are expected: the extension, sheet and user-limit rejections.
            // The duplicate and cancelled restores are expected to add none.
            Assert.Equal(3, _notifications.Count);
            Assert.StartsWith("ファイル名の拡張子が正しくありません。", (string)_notifications[0].Content);
            Assert.StartsWith("ファイルのシート名が正しくない、もしくは", (string)_notifications[1].Content);
            Assert.StartsWith("登録可能ユーザー数 40 を超えたため、処理を中止しました。", (string)_notifications[2].Content);
            foreach (var path in new[] { _backup, missingSheet, tooManyUsers, duplicateUser }) File.Delete(path);
        }
    }
}
