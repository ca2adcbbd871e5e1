/*
 * Tests UserViewModel's add, update and delete commands and its Excel export and import of users.
 * Each test runs on a new database with its own temp folder. The helpers set the bound properties
 * and then execute a command, as the form would. StoredUsers reads the table back through a new
 * context, ordered by UserNumber. Notifications are collected so a test can check both their text
 * and that none were raised.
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
using TouchRecorder.ViewModels;
using Xunit;

namespace TouchRecorder.Tests
{
    public class UserViewModelTests : DatabaseTest
    {
        private readonly UserViewModel _viewModel = new UserViewModel();
        private readonly List<INotification> _notifications = new List<INotification>();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "users-" + Guid.NewGuid().ToString("N"));

        public UserViewModelTests()
        {
            Directory.CreateDirectory(_folder);
            _viewModel.MetroNotification.Raised += (_, e) => _notifications.Add(e.Context);
            _viewModel.OnNavigatedTo(NavigationTo("UserView"));
        }

        private static List<User> StoredUsers()
        {
            using (var db = new EfDbContext())
            {
                // Ordering by UserNumber keeps list positions stable, so StoredUsers()[1] is user
                // 002 in the update test.
                return db.Users.OrderBy(x => x.UserNumber).ToList();
            }
        }

        private void AddUser(string number, string name, string kana)
        {
            _viewModel.UserNumber.Value = number;
            _viewModel.UserName.Value = name;
            _viewModel.UserKana.Value = kana;
            _viewModel.AddClick.Execute();
        }

        private void Select(string name)
        {
            // Single throws unless exactly one listed row has that name, so names in a test must
            // be unique.
            _viewModel.DataGridSelectedItem.Value = _viewModel.DataGridItemsSource.Single(x => x.UserName == name);
        }

        [Fact]
        public void Add_StoresAUser_UntilTheFreeEditionsCapOf40()
        {
            AddUser("001", "山田", "やまだ");
            var user = Assert.Single(StoredUsers());
            Assert.Equal(new[] { "001", "山田", "やまだ" }, new[] { user.UserNumber, user.UserName, user.UserKana });
            Assert.Single(_viewModel.DataGridItemsSource);

            // Adds users 002 to 040, formatted by ToString("000"), with a null kana, which takes
            // the total to 40 without any notification.
            for (var i = 2; i <= 40; i++) AddUser(i.ToString("000"), "利用者" + i, null);
            Assert.Equal(40, StoredUsers().Count);
            Assert.Empty(_notifications);

            // The 41st user is refused: the count stays at 40 and a single notification names the
            // limit.
            AddUser("041", "上限超え", null);

            Assert.Equal(40, StoredUsers().Count);
            Assert.Contains("登録可能ユーザー数 40 を超えるため", (string)Assert.Single(_notifications).Content);
        }

        [Fact]
        public void Update_ChangesTheSelectedUser()
        {
            AddUser("001", "山田", "やまだ");
            AddUser("002", "佐藤", "さとう");
            Select("佐藤");
            // Selecting a row is expected to copy its fields into the form, here the kana.
            Assert.Equal("さとう", _viewModel.UserKana.Value);

            _viewModel.UserName.Value = "鈴木";
            _viewModel.UserKana.Value = "すずき";
            _viewModel.UpdateClick.Execute();

            Assert.Equal(new[] { "山田", "鈴木" }, StoredUsers().Select(x => x.UserName));
            Assert.Equal("すずき", StoredUsers()[1].UserKana);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Delete_RemovesTheSelectedUserOnlyWhenConfirmed(bool answer)
        {
            AddUser("001", "山田", "やまだ");
            Select("山田");
            // The handler answers the delete confirmation with the test's value, so the user is
            // removed only when the answer is true.
            _viewModel.MetroConfirmation.Raised += (_, e) => ((IConfirmation)e.Context).Confirmed = answer;

            _viewModel.DeleteClick.Execute();

            Assert.Equal(answer ? 0 : 1, StoredUsers().Count);
        }

        [Fact]
        public async Task ExportThenImport_UpdatesChangedUsers_AddsBlankIdRows_SkipsBlankNames()
        {
            AddUser("001", "山田", "やまだ");
            var path = Path.Combine(_folder, "users.xlsx");
            _viewModel.ExportFilePath.Value = path;
            await _viewModel.ExportClick.ExecuteAsync();
            Assert.Contains("users.xlsx", (string)Assert.Single(_notifications).Content);

            using (var book = new XLWorkbook(path))
            {
                var sheet = book.Worksheet(nameof(User));
                // Row 2 renames the existing user, row 3 adds a user with a number and a name but
                // a blank ID cell, and row 4 has a number but no name.
                sheet.Cell(2, 3).SetValue("山田太郎");
                sheet.Cell(3, 2).SetValue("002");
                sheet.Cell(3, 3).SetValue("佐藤");
                sheet.Cell(4, 2).SetValue("003");
                book.Save();
            }
            _viewModel.ImportFilePath.Value = path;
            await _viewModel.ImportClick.ExecuteAsync();

            // The expected result is that the existing user is renamed, the blank-ID row is added
            // and the nameless row is skipped, which leaves two users.
            Assert.Equal(new[] { "山田太郎", "佐藤" }, StoredUsers().Select(x => x.UserName));
            Assert.Equal(2, _viewModel.DataGridItemsSource.Count);
            Assert.Equal("ユーザーの読込完了", _notifications.Last().Title);
        }

        [Fact]
        public async Task Import_ReportsAWrongExtensionAMissingSheetAndWrongHeaders()
        {
            var noUserSheet = Path.Combine(_folder, "other.xlsx");
            var wrongHeaders = Path.Combine(_folder, "headers.xlsx");
            using (var book = new XLWorkbook())
            {
                book.Worksheets.Add("Other").Cell(1, 1).SetValue("x");
                book.SaveAs(noUserSheet);
            }
            using (var book = new XLWorkbook())
            {
                var sheet = book.Worksheets.Add(nameof(User));
                sheet.Cell(1, 1).SetValue("ID");
                sheet.Cell(1, 2).SetValue("Name");
                sheet.Cell(2, 2).SetValue("山田");
                book.SaveAs(wrongHeaders);
            }

            // users.csv is never created, other.xlsx has no User sheet, and headers.xlsx has a
            // User sheet with the wrong header text.
            foreach (var path in new[] { Path.Combine(_folder, "users.csv"), noUserSheet, wrongHeaders })
            {
                _viewModel.ImportFilePath.Value = path;
                await _viewModel.ImportClick.ExecuteAsync();
            }

            // Messages are expected in the same order as the files, with surrounding whitespace
            // trimmed.
            Assert.Equal(new[] { "ファイル名の拡張子が正しくありません。", "ファイルのシート名が正しくありません。", "見出し行の項目名が正しくありません。" },
                _notifications.Select(x => ((string)x.Content).Trim()));
            // None of the three files adds a user.
            Assert.Empty(StoredUsers());
        }
    }
}
