/*
 * Tests the card screen's view model by driving its commands the way the screen does. The
 * constructor seeds three users and navigates, so the grid lists them. Reading a card sets
 * FelicaId and a status message. Linking a card means reading it, selecting a user row, running
 * the cell-change command and then Add. The database is then checked for the link, the updated
 * taps and the memo.
 */
using System;
using System.Linq;
using Prism.Interactivity.InteractionRequest;
using TouchRecorder.Models.DbAccess;
using TouchRecorder.Models.Entities;
using TouchRecorder.Models.Logics;
using TouchRecorder.ViewModels;
using Xunit;

namespace TouchRecorder.Tests
{
    public class CardViewModelTests : DatabaseTest
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so the view model exists before
        /// the users are saved. They appear in the grid only because OnNavigatedTo runs after
        /// SaveChanges. xUnit creates a new instance for each test, so each test gets a fresh view
        /// model.
        /// </summary>
        private readonly CardViewModel _viewModel = new CardViewModel();

        public CardViewModelTests()
        {
            using (var db = new EfDbContext())
            {
                db.Add(new User { UserId = "U1", UserNumber = "001", UserName = "山田", UserKana = "やまだ" });
                db.Add(new User { UserId = "U2", UserNumber = "002", UserName = "佐藤", UserKana = "さとう" });
                db.Add(new User { UserId = "U3", UserNumber = "103", UserName = "田中", UserKana = "たなか" });
                db.SaveChanges();
            }
            _viewModel.OnNavigatedTo(NavigationTo("CardView"));
        }

        private void ReadCard(string idm)
        {
            PutCardOnReader(idm);
            _viewModel.ReadCardClick.Execute();
        }

        private void LinkCardTo(string userId)
        {
            ReadCard(CardIdm);
            _viewModel.DataGridSelectedItem.Value = _viewModel.DataGridItemsSource.Single(x => x.UserId == userId);
            // Selecting the row and then executing the command matches the view, which runs
            // DataGridCurrentCellChanged after the click has selected the row.
            _viewModel.DataGridCurrentCellChanged.Execute();
            _viewModel.AddClick.Execute();
        }

        [Fact]
        public void ReadCard_ShowsAnUnregisteredCard_AndWithNoCardClearsItAndAsksAgain()
        {
            ReadCard(CardIdm);
            Assert.Equal(CardIdm, _viewModel.FelicaId.Value);
            Assert.Equal("このICカードは登録されていません。", _viewModel.CardStatusMessage.Value);

            // Reading with no card must clear the shown id and ask the user to hold the card
            // again.
            ReadCard(null);
            Assert.Equal(string.Empty, _viewModel.FelicaId.Value);
            Assert.Contains("もう一度カードをかざして読込ボタンを押してください。", _viewModel.Message.Value);
        }

        [Fact]
        public void Add_LinksTheCardToTheChosenUser_AndNamesTheCardsEarlierTaps()
        {
            using (var db = new EfDbContext())
            {
                // Only T1 carries the linked card's id, so the test expects the user's number and
                // name on T1 and no name on T2.
                db.Add(new TouchRecord { TouchRecordId = "T1", FelicaId = CardIdm, TouchDate = DateTime.Today, SelectedButton = "入場" });
                db.Add(new TouchRecord { TouchRecordId = "T2", FelicaId = "OTHER", TouchDate = DateTime.Today, SelectedButton = "入場" });
                db.SaveChanges();
            }

            LinkCardTo("U2");
            // Add cleared the selection; a cell change with no row selected must not fail.
            _viewModel.DataGridCurrentCellChanged.Execute();

            using (var db = new EfDbContext())
            {
                Assert.Equal("U2", db.Felicas.Find(CardIdm).UserId);
                var tap = db.TouchRecords.Find("T1");
                Assert.Equal(new[] { "002", "佐藤" }, new[] { tap.UserNumber, tap.UserName });
                Assert.Null(db.TouchRecords.Find("T2").UserName);
            }
            ReadCard(CardIdm);
            Assert.Contains("ユーザー氏名：佐藤", _viewModel.CardStatusMessage.Value);
        }

        [Fact]
        public void Add_WhenLinkingFails_KeepsTheCardAndDoesNotReportCompletion()
        {
            ReadCard(CardIdm);
            _viewModel.DataGridSelectedItem.Value = _viewModel.DataGridItemsSource.Single(x => x.UserId == "U1");
            _viewModel.DataGridCurrentCellChanged.Execute();
            // The test expects this injected response to count as a failed link: the card stays
            // shown and no completion message appears.
            _viewModel.TestResponse = new Response();

            _viewModel.AddClick.Execute();

            Assert.Equal(CardIdm, _viewModel.FelicaId.Value);
            Assert.DoesNotContain("登録処理が完了しました。", _viewModel.Message.Value);
        }

        [Fact]
        public void UpdateMemo_StoresTheMemo()
        {
            LinkCardTo("U1");
            ReadCard(CardIdm);

            _viewModel.Memo.Value = "予備カード";
            _viewModel.UpdateMemoClick.Execute();

            Assert.Equal("予備カード", CommonFelicaMemo());
        }

        private static string CommonFelicaMemo()
        {
            using (var db = new EfDbContext())
            {
                return db.Felicas.Find(CardIdm).Memo;
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Delete_UnlinksTheCardOnlyWhenConfirmed(bool answer)
        {
            LinkCardTo("U1");
            ReadCard(CardIdm);
            // Raise calls this handler before it returns, so the answer is set before the view
            // model reads Confirmed.
            _viewModel.MetroConfirmation.Raised += (_, e) => ((IConfirmation)e.Context).Confirmed = answer;

            _viewModel.DeleteClick.Execute();

            using (var db = new EfDbContext())
            {
                // When confirmed, the card's row is gone; when cancelled, it remains.
                Assert.Equal(answer, db.Felicas.Find(CardIdm) == null);
            }
        }

        [Fact]
        public void SearchListingUser_ListsUsersWhoseNumberNameOrKanaContainTheKeyword()
        {
            _viewModel.ListingUserKeyWord.Value = "田";
            _viewModel.SearchListingUserClick.Execute();
            // "田" matches the names 山田 and 田中. "さ" matches only the kana さとう. "10" matches only
            // the number 103. The expected order follows the order in which the users were seeded.
            Assert.Equal(new[] { "U1", "U3" }, _viewModel.DataGridItemsSource.Select(x => x.UserId));

            _viewModel.ListingUserKeyWord.Value = "さ";
            _viewModel.SearchListingUserClick.Execute();
            Assert.Equal(new[] { "U2" }, _viewModel.DataGridItemsSource.Select(x => x.UserId));

            _viewModel.ListingUserKeyWord.Value = "10";
            _viewModel.SearchListingUserClick.Execute();
            Assert.Equal(new[] { "U3" }, _viewModel.DataGridItemsSource.Select(x => x.UserId));
        }
    }
}
