/*
 * Backs the user registration screen. Reactive properties feed the grid and the input fields, and
 * each command's enabled state is derived from one of those properties. Each command passes the
 * input to a logic class and reports the outcome through MetroNotification or MetroConfirmation,
 * which the view turns into modal dialogs. After every change, RefreshUserList reloads the grid
 * and clears the selection. Everything registered in _disposables_ is released together by
 * Dispose.
 */
using System;
using System.Linq;
using System.Media;
using System.Text;
using System.Threading.Tasks;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Prism.Interactivity.InteractionRequest;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using TouchRecorder.Models.Entities;
using TouchRecorder.Models.Interface;
using TouchRecorder.Models.Logics;

namespace TouchRecorder.ViewModels
{
    /// <summary>
    /// ユーザー登録画面
    /// </summary>
    public class UserViewModel : IDisposable, INavigationAware
    {
        #region プロパティ

        /// <summary>
        /// データグリッドのソースアイテム
        /// </summary>
        public ReactiveCollection<User> DataGridItemsSource { get; private set; }

        /// <summary>
        /// データグリッドの選択行
        /// </summary>
        public ReactivePropertySlim<User> DataGridSelectedItem { get; private set; }

        /// <summary>
        /// ユーザー番号
        /// </summary>
        public ReactivePropertySlim<string> UserNumber { get; private set; }

        /// <summary>
        /// 氏名
        /// </summary>
        public ReactivePropertySlim<string> UserName { get; private set; }

        /// <summary>
        /// かな
        /// </summary>
        public ReactivePropertySlim<string> UserKana { get; private set; }

        /// <summary>
        /// エクスポート先ファイルパス
        /// </summary>
        public ReactivePropertySlim<string> ExportFilePath { get; private set; }

        /// <summary>
        /// 読込ファイルパス
        /// </summary>
        public ReactivePropertySlim<string> ImportFilePath { get; private set; }

        /// <summary>
        /// 追加クリック
        /// </summary>
        public ReactiveCommand AddClick { get; private set; }

        /// <summary>
        /// 更新クリック
        /// </summary>
        public ReactiveCommand UpdateClick { get; private set; }

        /// <summary>
        /// 削除クリック
        /// </summary>
        public ReactiveCommand DeleteClick { get; private set; }

        /// <summary>
        /// エクスポートクリック
        /// </summary>
        public AsyncReactiveCommand ExportClick { get; private set; }

        /// <summary>
        /// 読込クリック
        /// </summary>
        public AsyncReactiveCommand ImportClick { get; private set; }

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

            // ユーザー一覧を更新
            this.RefreshUserList();
        }

        /// <summary>
        /// 画面IDが同じ場合、trueを返却
        /// </summary>
        /// <param name="navigationContext">ナビゲーションコンテクスト</param>
        /// <returns>画面IDが同じ場合、trueを返却</returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // The region reuses this instance only when the incoming ScreenId equals the one
            // stored by OnNavigatedTo; two nulls also count as equal. A different id makes the
            // region create a new view instead.
            return this.ScreenId == navigationContext.Parameters["ScreenId"] as string;
        }

        /// <summary>
        /// 画面を離れるときに呼ばれます。
        /// </summary>
        /// <param name="navigationContext">ナビゲーションコンテクスト</param>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        #endregion

        #region フィールド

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
            // This is an explicit interface implementation, so it runs only through an IDisposable
            // reference. It releases the properties, the commands and the selection subscription
            // together.
            _disposables_.Dispose();
        }

        #endregion

        #region 初期化処理

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UserViewModel()
        {
            // All properties are created here, so they are non-null before the view's bindings
            // read them.
            this.InitializeBindings();
        }

        /// <summary>
        /// プロパティを初期化
        /// </summary>
        private void InitializeBindings()
        {
            this.DataGridItemsSource = new ReactiveCollection<User>().AddTo(this._disposables_);
            this.DataGridSelectedItem = new ReactivePropertySlim<User>().AddTo(this._disposables_);
            this.UserNumber = new ReactivePropertySlim<string>().AddTo(this._disposables_);
            this.UserName = new ReactivePropertySlim<string>().AddTo(this._disposables_);
            this.UserKana = new ReactivePropertySlim<string>().AddTo(this._disposables_);
            this.ExportFilePath = new ReactivePropertySlim<string>().AddTo(this._disposables_);
            this.ImportFilePath = new ReactivePropertySlim<string>().AddTo(this._disposables_);

            // 一覧で選んだユーザーを入力欄に表示
            this.DataGridSelectedItem.Where(x => x != null).Subscribe(this.DisplayUserEntity).AddTo(this._disposables_);

            // 追加は氏名が入力されている間だけ、更新と削除は一覧の行を選んでいる間だけ押せる
            this.AddClick = this.UserName.Select(x => !string.IsNullOrWhiteSpace(x)).ToReactiveCommand().WithSubscribe(this.Add_Click).AddTo(this._disposables_);
            this.UpdateClick = this.DataGridSelectedItem.Select(x => x != null).ToReactiveCommand().WithSubscribe(this.Update_Click).AddTo(this._disposables_);
            this.DeleteClick = this.DataGridSelectedItem.Select(x => x != null).ToReactiveCommand().WithSubscribe(this.Delete_Click).AddTo(this._disposables_);
            // AsyncReactiveCommand stays disabled while the returned Task runs, so a second click
            // during an export or import is ignored.
            this.ExportClick = this.ExportFilePath.Select(x => !string.IsNullOrWhiteSpace(x)).ToAsyncReactiveCommand().AddTo(this._disposables_).WithSubscribe(this.Export_Click);
            this.ImportClick = this.ImportFilePath.Select(x => !string.IsNullOrWhiteSpace(x)).ToAsyncReactiveCommand().AddTo(this._disposables_).WithSubscribe(this.Import_Click);
        }

        #endregion

        #region コマンドメソッド

        /// <summary>
        /// 追加クリック
        /// </summary>
        private void Add_Click()
        {
            // The registration limit travels with the request, so the limit check happens in
            // UserViewAddUser rather than here.
            var parameter = new UserViewAddUser.Parameter
            {
                UserRegistrationMaxCount = ViewConstants.USER_REGISTRATION_MAX_COUNT,
                UserNumber = this.UserNumber.Value,
                UserName = this.UserName.Value,
                UserKana = this.UserKana.Value,
            };
            IResponse response = new UserViewAddUser().DoProcess(new Request { Parameter = parameter });

            // When the limit warning is present, the early return keeps the typed values and
            // leaves the list as it was.
            if (response.Warnings.Contains(Warning.USER_VIEW_USER_REGISTRATION_MAX_COUNT_OVER))
            {
                SystemSounds.Hand.Play();
                this.MetroNotification.Raise(new Notification
                {
                    Title = "ユーザー登録の上限に達しました",
                    Content = $"登録可能ユーザー数 {ViewConstants.USER_REGISTRATION_MAX_COUNT} を超えるため、登録できません。{Environment.NewLine}（タッチ・レコーダー（フリーソフト版） の上限に達しました）"
                });
                return;
            }

            SystemSounds.Asterisk.Play();
            this.RefreshUserList();
        }

        /// <summary>
        /// 更新クリック
        /// </summary>
        private void Update_Click()
        {
            // UpdateClick is enabled only while a row is selected, so DataGridSelectedItem.Value
            // is non-null here.
            CommonUser.Update(new CommonUser.UpdateRequest
            {
                UserId = this.DataGridSelectedItem.Value.UserId,
                UserNumber = this.UserNumber.Value,
                UserName = this.UserName.Value,
                UserKana = this.UserKana.Value,
            });

            SystemSounds.Asterisk.Play();
            this.RefreshUserList();
        }

        /// <summary>
        /// 削除クリック
        /// </summary>
        private void Delete_Click()
        {
            // 削除確認ダイアログの表示
            var confirmation = this.TestConfirmation ?? new Confirmation { Title = "ユーザー削除の確認", Content = "選択したユーザーを削除します。よろしいですか？" };
            SystemSounds.Asterisk.Play();
            // Only a real Confirmation is shown as a dialog. A test-supplied IConfirmation of
            // another type skips the dialog, and its preset Confirmed value decides the result.
            if (confirmation is Confirmation == true)
            {
                this.MetroConfirmation.Raise((Confirmation)confirmation);
            }

            // 削除確認ダイアログでキャンセルされた場合は何もしない
            if (!confirmation.Confirmed)
            {
                return;
            }

            // The selected row is read before RefreshUserList clears the selection.
            CommonUser.Delete(this.DataGridSelectedItem.Value.UserId);

            SystemSounds.Asterisk.Play();
            this.RefreshUserList();
        }

        /// <summary>
        /// エクスポートクリック
        /// </summary>
        internal async Task Export_Click()
        {
            var parameter = new UserViewExport.Parameter { FilePath = this.ExportFilePath.Value };
            var request = new Request { Parameter = parameter };
            // The export runs on a worker thread. The await resumes on the UI thread, so the
            // notifications below are raised from the dispatcher.
            IResponse response = await Task.Run(() => new UserViewExport().DoProcess(request));

            // Errors are reported first, and IsSucceed alone then decides whether to continue. A
            // response that has errors but IsSucceed true would show both the error dialog and the
            // completion dialog.
            if (response.Errors.Count > 0)
            {
                var sb = new StringBuilder();
                // Only the open failure gets a line of explanation; any other error code appears
                // only as a number in the title.
                if (response.Errors.Contains(Error.USER_VIEW_EXPORT_FILE_OPEN_FAILED))
                {
                    sb.AppendLine("ファイルのオープンに失敗しました。");
                }
                this.NotifyErrors("ユーザーのエクスポート時、エラーが発生しました", response, sb);
            }

            if (response.IsSucceed == false)
            {
                return;
            }

            var result = (UserViewExport.Result)response.Result;

            SystemSounds.Asterisk.Play();
            this.MetroNotification.Raise(new Notification
            {
                Title = "ユーザーのエクスポート完了",
                Content = $"{result.OutputFileName}{Environment.NewLine}にユーザーを出力しました。"
            });
        }

        /// <summary>
        /// 読込クリック
        /// </summary>
        internal async Task Import_Click()
        {
            // The path is captured before the await, so the completion message names the file that
            // was actually imported even if the field changes during the import.
            var filePath = this.ImportFilePath.Value;
            var parameter = new UserViewImport.Parameter
            {
                FilePath = filePath,
                UserRegistrationMaxCount = ViewConstants.USER_REGISTRATION_MAX_COUNT
            };
            var request = new Request { Parameter = parameter };
            IResponse response = await Task.Run(() => new UserViewImport().DoProcess(request));

            // エラーごとに説明の行を追加する
            if (response.Errors.Count > 0)
            {
                var sb = new StringBuilder();
                if (response.Errors.Contains(Error.USER_VIEW_IMPORT_FILE_EXTENSION_NOT_SUPPORTED))
                {
                    sb.AppendLine("ファイル名の拡張子が正しくありません。");
                }
                if (response.Errors.Contains(Error.USER_VIEW_IMPORT_FILE_OPEN_FAILED))
                {
                    sb.AppendLine("ファイルのオープンに失敗しました。");
                }
                if (response.Errors.Contains(Error.USER_VIEW_IMPORT_SHEET_NAME_INVALID))
                {
                    sb.AppendLine("ファイルのシート名が正しくありません。");
                }
                if (response.Errors.Contains(Error.USER_VIEW_IMPORT_HEADER_COLUMN_NAME_INVALID))
                {
                    sb.AppendLine("見出し行の項目名が正しくありません。");
                }
                this.NotifyErrors("ユーザーの読込時、エラーが発生しました", response, sb);
            }

            if (response.IsSucceed == false)
            {
                return;
            }

            SystemSounds.Asterisk.Play();
            // The list is refreshed before the dialog opens, so the imported users are already
            // visible behind it.
            this.RefreshUserList();

            var message = new StringBuilder();
            message.AppendLine($"{System.IO.Path.GetFileName(filePath)}{Environment.NewLine}からユーザーを読み込みました。");
            // 上限に達した後の新しいユーザーは登録されていない
            if (response.Warnings.Contains(Warning.USER_VIEW_USER_REGISTRATION_MAX_COUNT_OVER))
            {
                message.AppendLine($"登録可能ユーザー数 {ViewConstants.USER_REGISTRATION_MAX_COUNT} を超えたユーザーは登録しませんでした。");
                message.AppendLine("（タッチ・レコーダー（フリーソフト版） の上限に達しました）");
            }
            this.MetroNotification.Raise(new Notification
            {
                Title = "ユーザーの読込完了",
                Content = message.ToString()
            });
        }

        #endregion

        #region プライベートメソッド

        /// <summary>
        /// エラー番号をタイトルに付けてエラーを通知
        /// </summary>
        private void NotifyErrors(string _title, IResponse _response, StringBuilder _content)
        {
            SystemSounds.Hand.Play();
            this.MetroNotification.Raise(new Notification
            {
                Title = $"{_title}（エラー番号：{string.Join(", ", _response.Errors.Cast<Error>().Select(x => ((int)x).ToString()).Distinct())} ）",
                Content = _content.ToString()
            });
        }

        /// <summary>
        /// ユーザー一覧を読み直して選択を解除
        /// </summary>
        private void RefreshUserList()
        {
            // Clearing the selection disables Update and Delete. The null filter on the selection
            // subscription means the input fields keep their last values.
            this.DataGridSelectedItem.Value = null;
            this.DataGridItemsSource.Clear();
            foreach (User item in CommonUser.SearchAllUser())
            {
                this.DataGridItemsSource.Add(item);
            }
        }

        /// <summary>
        /// Userエンティティ情報を入力欄に表示
        /// </summary>
        private void DisplayUserEntity(User user)
        {
            this.UserNumber.Value = user.UserNumber;
            this.UserName.Value = user.UserName;
            this.UserKana.Value = user.UserKana;
        }

        #endregion
    }
}
