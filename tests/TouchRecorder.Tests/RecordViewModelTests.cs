/*
 * Exercises RecordViewModel's date search and Excel export over four taps the constructor stores:
 * B1 at 8 and B2 at 10 on 2 March, A on 1 March and C on 3 March. Search sets the from and to
 * dates, runs SearchClick and returns the listed FelicaIds in list order. Exported workbooks are
 * read back with ClosedXML. Every MetroNotification raised is collected in _notifications, so each
 * test can count the notifications and read their title and content. xUnit makes a new instance
 * for each test, so each test starts with a fresh view model and an empty list.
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
    public class RecordViewModelTests : DatabaseTest
    {
        private readonly RecordViewModel _viewModel = new RecordViewModel();
        private readonly List<INotification> _notifications = new List<INotification>();

        public RecordViewModelTests()
        {
            _viewModel.MetroNotification.Raised += (_, e) => _notifications.Add(e.Context);
            // Stored out of order, so the search has to sort them.
            StoreTap("C", new DateTime(2026, 3, 3), 9);
            StoreTap("B2", new DateTime(2026, 3, 2), 10);
            StoreTap("B1", new DateTime(2026, 3, 2), 8);
            StoreTap("A", new DateTime(2026, 3, 1), 12);
        }

        /// <summary>
        /// Each tap is saved in its own context, with its id taken from EfDbContext.GenerateId.
        /// </summary>
        private static void StoreTap(string felicaId, DateTime date, int hour)
        {
            using (var db = new EfDbContext())
            {
                db.Add(new TouchRecord { TouchRecordId = EfDbContext.GenerateId(), FelicaId = felicaId, TouchDate = date, TouchTime = TimeSpan.FromHours(hour), SelectedButton = "入場" });
                db.SaveChanges();
            }
        }

        private async Task<string[]> Search(DateTime? from, DateTime? to)
        {
            _viewModel.SearchConditionsTextDueDateFrom.Value = from;
            _viewModel.SearchConditionsTextDueDateTo.Value = to;
            await _viewModel.SearchClick.ExecuteAsync();
            return _viewModel.DataGridItemsSource.Select(x => x.FelicaId).ToArray();
        }

        [Fact]
        public async Task Search_FiltersByInclusiveDatesAndSortsByDateThenTime()
        {
            // A from-value of 2 March 15:00 still lists B1 at 08:00, so the lower bound is
            // expected to match on the date alone; a to-value of 2 March includes that whole day.
            Assert.Equal(new[] { "B1", "B2", "C" }, await Search(new DateTime(2026, 3, 2, 15, 0, 0), null));
            Assert.Equal(new[] { "A", "B1", "B2" }, await Search(null, new DateTime(2026, 3, 2)));
            // With both bounds on 2 March, B1 comes before B2 because taps on the same date are
            // ordered by their time.
            Assert.Equal(new[] { "B1", "B2" }, await Search(new DateTime(2026, 3, 2), new DateTime(2026, 3, 2)));
        }

        [Fact]
        public async Task NavigatingWithNoDates_EmptiesTheList()
        {
            // The list is filled first, so an empty list afterwards shows that navigation cleared
            // it.
            await Search(new DateTime(2026, 3, 1), null);
            _viewModel.SearchConditionsTextDueDateFrom.Value = null;

            _viewModel.OnNavigatedTo(NavigationTo("RecordView"));
            // The load started by OnNavigatedTo is not awaited, so the loop polls
            // ProgressRingVisible up to 100 times, 50 ms apart (5 seconds in all), until the ring
            // is hidden.
            for (var i = 0; i < 100 && _viewModel.ProgressRingVisible.Value; i++) await Task.Delay(50);

            Assert.Empty(_viewModel.DataGridItemsSource);
        }

        [Fact]
        public async Task Export_WritesTheListedTapsAndNamesTheFile()
        {
            // A lower bound of 2 March lists B1, B2 and C, and these are the taps the export
            // should write.
            await Search(new DateTime(2026, 3, 2), null);
            var path = Path.Combine(Path.GetTempPath(), "touch-export-" + Guid.NewGuid().ToString("N"));
            // The path has no extension, and the test expects .xlsx to be added to it.
            _viewModel.ExportFilePath.Value = path;

            await _viewModel.ExportClick.ExecuteAsync();

            using (var book = new XLWorkbook(path + ".xlsx"))
            {
                var sheet = book.Worksheet("タッチ記録");
                Assert.Equal(new[] { "タッチ日付", "タッチ時刻", "押したボタン", "ユーザー番号", "氏名", "カード識別番号" },
                    Enumerable.Range(1, 6).Select(c => sheet.Cell(1, c).GetString()));
                // Rows 2 to 4 hold the listed taps in list order, and row 5 is empty, so A, which
                // was not listed, is not written.
                Assert.Equal(new[] { "B1", "B2", "C" }, Enumerable.Range(2, 3).Select(r => sheet.Cell(r, 6).GetString()));
                Assert.True(sheet.Cell(5, 1).IsEmpty());
            }
            File.Delete(path + ".xlsx");
            Assert.Contains(Path.GetFileName(path) + ".xlsx", (string)Assert.Single(_notifications).Content);
        }

        [Fact]
        public async Task Export_WithABlankPathDoesNothing_AndAnUnwritablePathReportsTheFileOpenError()
        {
            await Search(new DateTime(2026, 3, 1), null);
            // For a path that is only whitespace, no notification is expected, so no export is
            // attempted.
            _viewModel.ExportFilePath.Value = " ";
            await _viewModel.ExportClick.ExecuteAsync();
            Assert.Empty(_notifications);

            // A folder on the path is a file, so the workbook cannot be written.
            var file = Path.GetTempFileName();
            _viewModel.ExportFilePath.Value = Path.Combine(file, "out.xlsx");
            await _viewModel.ExportClick.ExecuteAsync();
            File.Delete(file);

            var notification = Assert.Single(_notifications);
            // The title is expected to carry error number 1, and the content the file-open failure
            // message.
            Assert.StartsWith("データのエクスポート時、エラーが発生しました（エラー番号：1 ）", notification.Title);
            Assert.Contains("ファイルのオープンに失敗しました。", (string)notification.Content);
        }
    }
}
