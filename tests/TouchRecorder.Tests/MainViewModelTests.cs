/*
 * Checks MainViewModel against the fresh database the base class builds. On construction it trims
 * the tap table. Its enter and leave commands read the card IDm that PutCardOnReader places in
 * FELICA_IDM, store one tap row and report through Message. The command tests build the view model
 * through OpenMainView, so OnNavigatedTo has run before any command executes. Results are read
 * back through a new EfDbContext, so the assertions see what was saved.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using TouchRecorder.Models.DbAccess;
using TouchRecorder.Models.Entities;
using TouchRecorder.ViewModels;
using Xunit;

namespace TouchRecorder.Tests
{
    public class MainViewModelTests : DatabaseTest
    {
        /// <summary>
        /// Builds the view model and then navigates it with ScreenId=MainView, the parameter
        /// NavigationTo builds.
        /// </summary>
        private static MainViewModel OpenMainView()
        {
            var viewModel = new MainViewModel();
            viewModel.OnNavigatedTo(NavigationTo("MainView"));
            return viewModel;
        }

        [Fact]
        public void Construction_PrunesTapsBeyondTheCap_KeepingTheNewestById()
        {
            using (var db = new EfDbContext())
            {
                // The recursive CTE yields i from 1 to 200003 and printf pads it to eight digits,
                // so ids run from 00000001 to 00200003 and sort as text in numeric order; one SQL
                // statement inserts every row without tracking 200003 entities.
                db.Database.ExecuteSqlRaw(
                    "WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < {0}) " +
                    "INSERT INTO t_TouchRecord (TouchRecordId, TouchDate, TouchTime, FelicaId, CreateDateTime, UpdateDateTime) " +
                    "SELECT printf('%08d', i), {1}, {2}, {3}, {1}, {1} FROM n",
                    200003, new DateTime(2026, 1, 1), TimeSpan.Zero, CardIdm);
            }

            // Only the constructor runs here, with no navigation, so the pruning is expected to
            // happen at construction.
            var viewModel = new MainViewModel();

            Assert.Contains("削除件数：3", viewModel.Message.Value);
            using (var db = new EfDbContext())
            {
                // 200003 inserted minus 3 deleted leaves 200000, and a minimum of 00000004 shows
                // that the three lowest ids were the ones removed.
                Assert.Equal(200000, db.TouchRecords.Count());
                Assert.Equal("00000004", db.TouchRecords.Min(x => x.TouchRecordId));
            }
        }

        [Fact]
        public async Task EnterClick_WithAnUnregisteredCard_StoresTheTapAndAsksForRegistration()
        {
            // No User or Felica row mentions this IDm, so the card is read but is not linked to
            // anyone.
            PutCardOnReader(CardIdm);
            var viewModel = OpenMainView();

            await viewModel.EnterClick.ExecuteAsync();

            using (var db = new EfDbContext())
            {
                var record = Assert.Single(db.TouchRecords.ToList());
                Assert.Equal("入場", record.SelectedButton);
                Assert.Equal(CardIdm, record.FelicaId);
                Assert.Null(record.UserName);
            }
            Assert.Contains("「入場」 を記録しました。カード識別番号：" + CardIdm, viewModel.Message.Value);
            Assert.Contains("カード登録を行ってください。", viewModel.Message.Value);
            // After a tap is stored, the FelicaId property is expected to be cleared to an empty
            // string.
            Assert.Equal(string.Empty, viewModel.FelicaId.Value);
        }

        [Fact]
        public async Task LeaveClick_WithALinkedCard_StoresTheUsersNumberAndName()
        {
            // The Felica row links the card to U1, which is where the tap's user number and name
            // are expected to come from.
            using (var db = new EfDbContext())
            {
                db.Add(new User { UserId = "U1", UserNumber = "007", UserName = "山田" });
                db.Add(new Felica { FelicaId = CardIdm, UserId = "U1" });
                db.SaveChanges();
            }
            PutCardOnReader(CardIdm);
            var viewModel = OpenMainView();

            await viewModel.LeaveClick.ExecuteAsync();

            using (var db = new EfDbContext())
            {
                var record = Assert.Single(db.TouchRecords.ToList());
                Assert.Equal("退場", record.SelectedButton);
                Assert.Equal("007", record.UserNumber);
                Assert.Equal("山田", record.UserName);
            }
            Assert.DoesNotContain("カード登録を行ってください。", viewModel.Message.Value);
        }

        [Fact]
        public async Task EnterClick_WithNoCard_LogsTheTimeoutAndStoresNothing()
        {
            // PutCardOnReader is not called here, so FELICA_IDM stays null from the base
            // constructor and the read is expected to time out.
            var viewModel = OpenMainView();

            await viewModel.EnterClick.ExecuteAsync();

            Assert.Contains("カード読取処理がタイムアウトしました。", viewModel.Message.Value);
            using (var db = new EfDbContext())
            {
                Assert.Empty(db.TouchRecords);
            }
        }
    }
}
