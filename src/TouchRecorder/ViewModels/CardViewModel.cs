/*
 * Backs a WPF screen that reads an IC card, shows which user the card is linked to and its memo,
 * and lets the operator update the memo, unlink the card, or link it to a user picked from a
 * searchable user grid. Reactive properties hold the screen state, and the commands enable
 * themselves from it: the show-user, memo and delete commands need a non-blank FelicaId, and Add
 * also needs a held UserId and a selected grid row. Reading a card fills FelicaId and then looks
 * up its stored record, which writes UserId and Memo. Choosing a grid row overwrites UserId, so
 * whichever happened last decides the user passed to Add. When the Test properties are set, they
 * replace the dialog, the request, or the read and link results. Every property and command is
 * added to one CompositeDisposable, which Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using Prism.Interactivity.InteractionRequest;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using TouchRecorder.Models.Entities;
using TouchRecorder.Models.Interface;
using TouchRecorder.Models.Logics;

namespace TouchRecorder.ViewModels
{
    // NOTE:フィールド型でプロパティ名をつけると、VisualStudioの構造解析機能が誤動作するので、プロパティ名の末尾にアンダーバーを入れている。
    /// <summary>
    /// カード管理画面
    /// </summary>
    public class CardViewModel : IDisposable, INavigationAware
    {
        #region プロパティ

        /// <summary>
        /// 画面上部メッセージ
        /// </summary>
        public ReactivePropertySlim<string> Message { get; private set; }

        /// <summary>
        /// FelicaId
        /// </summary>
        public ReactivePropertySlim<string> FelicaId { get; private set; }

        /// <summary>
        /// ICカード状態表示
        /// </summary>
        public ReactivePropertySlim<string> CardStatusMessage { get; private set; }

        /// <summary>
        /// メモ
        /// </summary>
        public ReactivePropertySlim<string> Memo { get; private set; }

        /// <summary>
        /// 登録一覧検索キーワード
        /// </summary>
        public ReactivePropertySlim<string> ListingUserKeyWord { get; private set; }

        /// <summary>
        /// データグリッドのソースアイテム
        /// </summary>
        public ReactiveCollection<User> DataGridItemsSource { get; private set; }

        /// <summary>
        /// データグリッドの選択行
        /// </summary>
        public ReactivePropertySlim<User> DataGridSelectedItem { get; private set; }

        /// <summary>
        /// ICカード読込クリック
        /// </summary>
        public ReactiveCommand ReadCardClick { get; private set; }

        /// <summary>
        /// ICカードに紐付くユーザー情報の表示クリック
        /// </summary>
        public ReactiveCommand ShowUserInfoClick { get; private set; }

        /// <summary>
        /// メモ更新クリック
        /// </summary>
        public ReactiveCommand UpdateMemoClick { get; private set; }

        /// <summary>
        /// 登録一覧検索クリック
        /// </summary>
        public ReactiveCommand SearchListingUserClick { get; private set; }

        /// <summary>
        /// データグリッドのセル選択変更
        /// </summary>
        public ReactiveCommand DataGridCurrentCellChanged { get; private set; }

        /// <summary>
        /// 削除クリック
        /// </summary>
        public ReactiveCommand DeleteClick { get; private set; }

        /// <summary>
        /// 追加クリック
        /// </summary>
        public ReactiveCommand AddClick { get; private set; }

        #endregion

        #region 処理結果通知プロパティ

        /// <summary>
        /// 汎用通知
        /// </summary>
        public InteractionRequest<Notification> MetroNotification { get; private set; } = new InteractionRequest<Notification>();

        /// <summary>
        /// 汎用確認
        /// </summary>
        public InteractionRequest<Confirmation> MetroConfirmation { get; private set; } = new InteractionRequest<Confirmation>();

        #endregion

        #region 単体テスト用プロパティ

        /// <summary>
        /// ダイアログ
        /// </summary>
        public IConfirmation TestConfirmation { get; set; }

        /// <summary>
        /// 外部入力パラメーター
        /// </summary>
        public IRequest TestRequest { get; set; }

        /// <summary>
        /// 外部出力パラメーター
        /// </summary>
        public IResponse TestResponse { get; set; }

        #endregion

        #region INavigationAware

        /// <summary>
        /// 画面ID
        /// </summary>
        public string ScreenId { get; private set; }

        /// <summary>
        /// 画面に遷移した際に呼ばれる。
        /// </summary>
        /// <param name="navigationContext">ナビゲーションコンテクスト</param>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // 画面IDを保持
            ScreenId = navigationContext.Parameters["ScreenId"] as string;

            // ユーザー検索処理を行い、ユーザーリストを返却します。
            List<User> result = CommonUser.SearchUserByKeyword(this.ListingUserKeyWord.Value);

            // データグリッドを更新
            this.DataGridItemsSource.Clear();
            // The grid is cleared and refilled from the keyword search. On first navigation the
            // keyword is still the property's initial value, because nothing has been typed yet.
            foreach (User item in result)
            {
                this.DataGridItemsSource.Add(item);
            }
        }

        /// <summary>
        /// 画面IDが同じ場合、trueを返却
        /// </summary>
        /// <param name="navigationContext">ナビゲーションコンテクスト</param>
        /// <returns>画面IDが同じ場合、trueを返却</returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // 1つのナビゲーション要求で複数の画面が開かれないような判定を行っている。
            return this.ScreenId == navigationContext.Parameters["ScreenId"] as string;
        }

        /// <summary>
        /// このインスタンスは、再利用されないため、特に処理は行いません。
        /// </summary>
        /// <param name="navigationContext">ナビゲーションコンテクスト</param>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // 本クラスは再利用されない
        }

        #endregion

        #region フィールド

        /// <summary>
        /// ユーザーID
        /// </summary>
        private ReactivePropertySlim<string> UserId { get; set; }

        /// <summary>
        /// リスナーの登録解除用
        /// </summary>
        private CompositeDisposable _disposables_ = new CompositeDisposable();

        #endregion

        #region IDiposable 実装

        /// <summary>
        /// リスナーの登録の解除
        /// </summary>
        void IDisposable.Dispose()
        {
            // Releases the collection, every property and every command created in
            // InitializeBindings, because each was added to this container.
            _disposables_.Dispose();
        }

        #endregion

        #region 初期化処理

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CardViewModel()
        {
            // イベント初期化
            this.InitializeBindings();

            // メッセージ
            this.Message.Value = "カードをかざして読込ボタンを押してください。";
        }

        /// <summary>
        /// プロパティを初期化
        /// </summary>
        private void InitializeBindings()
        {
            // Each object is added to _disposables_, so a single Dispose call releases them all.
            this.DataGridItemsSource = new ReactiveCollection<User>().AddTo(this._disposables_);
            this.DataGridSelectedItem = new ReactivePropertySlim<User>().AddTo(this._disposables_);

            // Message must exist before the constructor writes the opening prompt, which is why
            // the constructor runs InitializeBindings first.
            this.Message = new ReactivePropertySlim<string>().AddTo(this._disposables_);

            // FelicaId, UserId and DataGridSelectedItem are created before the commands, because
            // several commands below are built from their value streams.
            this.FelicaId = new ReactivePropertySlim<string>().AddTo(this._disposables_);
            this.CardStatusMessage = new ReactivePropertySlim<string>().AddTo(this._disposables_);
            this.Memo = new ReactivePropertySlim<string>().AddTo(this._disposables_);
            this.ListingUserKeyWord = new ReactivePropertySlim<string>().AddTo(this._disposables_);
            this.UserId = new ReactivePropertySlim<string>().AddTo(this._disposables_);

            // Reading a card, searching the user list and tracking the grid cell are enabled from
            // the start, with no condition.
            this.ReadCardClick = new ReactiveCommand().WithSubscribe(this.ReadCard_Click).AddTo(this._disposables_);
            // Showing the linked user, updating the memo and deleting are enabled only while
            // FelicaId holds non-whitespace text, so clearing FelicaId after a read failure,
            // delete or add disables them.
            this.ShowUserInfoClick = this.FelicaId.Select(x => !string.IsNullOrWhiteSpace(x)).ToReactiveCommand().WithSubscribe(this.SearchUser_Click).AddTo(this._disposables_);
            this.UpdateMemoClick = this.FelicaId.Select(x => !string.IsNullOrWhiteSpace(x)).ToReactiveCommand().WithSubscribe(this.UpdateMemo_Click).AddTo(this._disposables_);
            this.SearchListingUserClick = new ReactiveCommand().WithSubscribe(this.SearchListingUser_Click).AddTo(this._disposables_);
            // Copies the selected row's UserId into UserId on each current-cell change, which
            // feeds the Add condition below.
            this.DataGridCurrentCellChanged = new ReactiveCommand().WithSubscribe(this.DataGrid_CurrentCellChanged).AddTo(this._disposables_);
            this.DeleteClick = this.FelicaId.Select(x => !string.IsNullOrWhiteSpace(x)).ToReactiveCommand().WithSubscribe(this.Delete_Click).AddTo(this._disposables_);
            // Add is enabled only when all three hold: FelicaId is non-blank, UserId is non-blank
            // and a grid row is selected. For example, after reading an unregistered card UserId
            // is empty, so Add stays off until a row is chosen and the cell-change command copies
            // that row's UserId.
            this.AddClick = this.FelicaId.Select(x => !string.IsNullOrWhiteSpace(x)).CombineLatest(this.UserId, (x, y) => x && !string.IsNullOrWhiteSpace(y)).CombineLatest(this.DataGridSelectedItem, (x, y) => x && y != null).ToReactiveCommand().WithSubscribe(this.Add_Click).AddTo(this._disposables_);
        }

        #endregion

        #region コマンドメソッド

        /// <summary>
        /// ICカード読込クリック
        /// </summary>
        private void ReadCard_Click()
        {
            // ポーリングリクエスト回数を取得する
            int count;
            // The polling count comes from configuration, and a missing or non-numeric setting
            // falls back to 20.
            if (!int.TryParse(AppConfig.GetValue(AppConfig.Key.CardViewFelicaPollingCount), out count))
            {
                count = 20;
            }
            
            // ICカード情報読込
            CommonReadFelica.Parameter parameter = new CommonReadFelica.Parameter { PollingCount = count };
            // When TestResponse is set, no card is polled and that response is used as the read
            // result.
            IResponse response = this.TestResponse ?? new CommonReadFelica().DoProcess(new Request { Parameter = parameter });

            // メッセージ表示をクリア
            this.Message.Value = string.Empty;

            // Message was cleared just above, so the two lines appended in either branch become
            // the whole message.
            if (response.IsSucceed)
            {
                SystemSounds.Asterisk.Play();

                // 成功時の処理
                CommonReadFelica.Result result = (CommonReadFelica.Result)response.Result;
                // Storing the card ID enables the ID-gated commands. SearchUser_Click then loads
                // this card's stored record, which replaces UserId and Memo with its values or
                // empties them.
                this.FelicaId.Value = result.Idm;
                this.SearchUser_Click();

                // The reader's own message comes first, then the next-step prompt, and
                // AppendMessage joins them with a newline.
                this.AppendMessage(response.Message);
                this.AppendMessage("右側の一覧から紐付けるユーザーを選択し、カードを登録してください。");
            }
            else
            {
                SystemSounds.Hand.Play();
                
                // 失敗時の処理
                this.FelicaId.Value = string.Empty;
                // Passing null empties UserId and Memo and shows the not-registered status, so
                // nothing from a previous card stays next to the blank ID.
                this.DisplayFelicaEntity(null);

                this.AppendMessage(response.Message);
                this.AppendMessage("もう一度カードをかざして読込ボタンを押してください。");
            }
        }

        /// <summary>
        /// ICカードに割り当てられているユーザー情報を検索クリック
        /// </summary>
        private void SearchUser_Click()
        {
            // Looks up the stored card record by the current ID. This runs both from the show-user
            // command and right after a successful read.
            Felica felica = CommonFelica.Find(this.FelicaId.Value);
            this.DisplayFelicaEntity(felica);

            // An unknown card stops here, with the not-registered status already set by
            // DisplayFelicaEntity. Otherwise CardStatusMessage is set only by DisplayUserEntity
            // below.
            if (felica == null)
            {
                return;
            }

            // The linked user is fetched by the UserId on the card record, and a user that is not
            // found produces the not-assigned status.
            User user = CommonUser.Find(felica.UserId);
            this.DisplayUserEntity(user);
        }

        /// <summary>
        /// メモ更新
        /// </summary>
        private void UpdateMemo_Click()
        {
            // A zero result only empties the memo box and leaves Message unchanged. Any other
            // result is reported as a successful update.
            if (CommonFelica.UpdateMemo(this.FelicaId.Value, this.Memo.Value) == 0)
            {
                this.Memo.Value = string.Empty;
                return;
            }

            SystemSounds.Asterisk.Play();

            // Message is cleared first, so only the result line and the next-step prompt are
            // shown.
            this.Message.Value = string.Empty;
            this.AppendMessage("メモを更新しました。");
            this.AppendMessage("別のカードを処理する場合は、カードをかざして読込ボタンを押してください。");
        }

        /// <summary>
        /// Felicaを削除
        /// </summary>
        private void Delete_Click()
        {
            // 削除確認ダイアログの表示
            var confirmation = this.TestConfirmation ?? new Confirmation { Title = "カード登録解除の確認", Content = "このICカードを登録解除します。よろしいですか？" };
            SystemSounds.Asterisk.Play();
            // Only a real Confirmation is raised through the dialog request. Any other
            // IConfirmation set for tests is never shown, and its Confirmed value is read as it
            // stands.
            if (confirmation is Confirmation)
            {
                this.MetroConfirmation.Raise((Confirmation)confirmation);
            }

            // 削除確認ダイアログでOKボタンが押下された場合
            if (!confirmation.Confirmed)
            {
                // Confirmed is read right after Raise returns, so declining ends the method and
                // leaves the card and screen untouched.
                return;
            }

            // After the card record is deleted, the ID and the shown record are cleared, which
            // disables the ID-gated commands.
            CommonFelica.Delete(this.FelicaId.Value);

            this.FelicaId.Value = string.Empty;
            this.DisplayFelicaEntity(null);

            SystemSounds.Asterisk.Play();

            this.Message.Value = string.Empty;
            this.AppendMessage("登録解除処理が完了しました。");
            this.AppendMessage("別のカードを処理する場合は、カードをかざして読込ボタンを押してください。");
        }

        /// <summary>
        /// 登録ユーザー一覧の検索
        /// </summary>
        private void SearchListingUser_Click()
        {
            // ユーザー検索処理を行い、ユーザーリストを返却
            List<User> result = CommonUser.SearchUserByKeyword(this.ListingUserKeyWord.Value);

            // データグリッドを更新
            this.DataGridItemsSource.Clear();
            // This is the same refill as on navigation: the grid is cleared first, so results
            // never pile up across searches.
            foreach (User item in result)
            {
                this.DataGridItemsSource.Add(item);
            }
        }

        /// <summary>
        /// データグリッドのセル選択変更
        /// </summary>
        private void DataGrid_CurrentCellChanged()
        {
            // 選択されたアイテムを取得
            User selectedUser = this.DataGridSelectedItem.Value;

            // UserIDを保持
            // With no row selected (after Add or a new search), no user is held.
            this.UserId.Value = selectedUser?.UserId;
        }

        /// <summary>
        /// 追加クリック
        /// </summary>
        private void Add_Click()
        {
            // The link logic object is created even when TestResponse is set, but it is called
            // only when TestResponse is not set.
            CardViewAdd logic = new CardViewAdd();
            // A TestRequest replaces the request built from the screen, so FelicaId, UserId and
            // Memo are not read in that case.
            IRequest request = this.TestRequest ?? new Request { Parameter = new CardViewAdd.Parameter { FelicaId = this.FelicaId.Value, UserId = this.UserId.Value, Memo = this.Memo.Value } };
            // With TestResponse set, the link logic is not run and that response is used instead.
            IResponse response = this.TestResponse ?? logic.DoProcess(request);
            if (!response.IsSucceed)
            {
                // On failure the card and the chosen user stay on screen, so Add can be pressed again.
                SystemSounds.Hand.Play();
                this.Message.Value = string.Empty;
                this.AppendMessage("登録処理に失敗しました。もう一度登録ボタンを押してください。");
                return;
            }

            // 画面に表示されているメモをクリア
            this.FelicaId.Value = string.Empty;
            // Clearing the ID and calling DisplayFelicaEntity(null) empties UserId and Memo.
            // Together with clearing the selected row below, this turns every Add condition false
            // until a new card is read and a row is chosen.
            this.DisplayFelicaEntity(null);

            // データグリッドの選択行をクリア
            this.DataGridSelectedItem.Value = null;

            SystemSounds.Asterisk.Play();

            // Clearing before appending leaves only the completion line and the next-card prompt
            // on screen.
            this.Message.Value = string.Empty;
            this.AppendMessage("登録処理が完了しました。");
            this.AppendMessage("別のカードを処理する場合は、カードをかざして読込ボタンを押してください。");
        }

        #endregion

        #region プライベートメソッド

        /// <summary>
        /// 末尾に改行コードを追加して、指定メッセージを表示
        /// </summary>
        /// <param name="msg">メッセージ</param>
        private void AppendMessage(string msg)
        {
            // 末尾に改行コードを追加して、指定メッセージを表示
            string current = this.Message.Value;
            // For example, with Message empty, appending "A" gives "A", and appending "B" next
            // gives "A", a newline, then "B". A null or empty current value gets no leading
            // newline.
            if (!string.IsNullOrEmpty(current))
            {
                current += Environment.NewLine;
            }

            current += msg;

            this.Message.Value = current;
        }

        /// <summary>
        /// Felicaエンティティ情報を表示
        /// </summary>
        /// <param name="felica"></param>
        private void DisplayFelicaEntity(Felica felica)
        {
            // Null means the current ID has no stored record. UserId is emptied too, which turns
            // the Add condition off until a grid row is picked.
            if (felica == null)
            {
                this.UserId.Value = string.Empty;
                this.Memo.Value = string.Empty;
                this.CardStatusMessage.Value = "このICカードは登録されていません。";
                return;
            }

            // For a found record, only UserId and Memo change. CardStatusMessage is left to
            // DisplayUserEntity, which SearchUser_Click calls next.
            this.UserId.Value = felica.UserId;
            this.Memo.Value = felica.Memo;
        }

        /// <summary>
        /// Userエンティティ情報を表示
        /// </summary>
        /// <param name="user"></param>
        private void DisplayUserEntity(User user)
        {
            // A card record whose user cannot be found is reported as not assigned to any user.
            if (user == null)
            {
                this.CardStatusMessage.Value = "このICカードはユーザーに割り当てられていません。";
                return;
            }

            // Builds three lines: the heading, the user number, then the name followed by a
            // full-width space and the kana, with no trailing newline. For example, number 7, name
            // X and kana Y give the heading, a number line ending in 7, and a name line ending in
            // X, a full-width space and Y.
            var msg = new System.Text.StringBuilder();

            msg.AppendLine("このICカードは、次のユーザーに割り当てられています。");
            msg.AppendLine("ユーザー番号：" + user.UserNumber);
            msg.Append("ユーザー氏名：" + user.UserName);
            msg.Append("　" + user.UserKana);

            this.CardStatusMessage.Value = msg.ToString();
        }

        #endregion
    }
}
