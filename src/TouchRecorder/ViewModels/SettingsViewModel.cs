/*
 * Backs a settings screen that backs up data to a file, restores data from a file, and edits and
 * saves the labels of the enter and leave buttons. The view binds to reactive properties, and
 * three commands are gated by them: backup and restore need a non-blank path, and saving labels
 * needs both labels to pass validation. Backup and restore run the same sequence: confirm, show
 * the progress ring, run the logic on a worker thread, hide the ring, report errors, stop on
 * failure, otherwise clear the path and announce completion. The Test* properties replace the
 * dialog, the request or the logic call. Every property and command is held in one
 * CompositeDisposable that Dispose releases.
 */
using System;
using System.Text;
using System.Linq;
using System.Media;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using System.Collections.Generic;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prism.Regions;
using Prism.Interactivity.InteractionRequest;

namespace TouchRecorder.ViewModels
{
    /// <summary>
    /// Created by Prism region navigation; INavigationAware decides whether an existing instance is
    /// reused for a given ScreenId.
    /// </summary>
    public class SettingsViewModel
        : IDisposable,
          INavigationAware
    {
        #region メンバー

        #region プロパティ

        /// <summary>
        /// プログレスリング表示制御
        /// </summary>
        public ReactivePropertySlim<bool> ProgressRingVisible
        {
            // Set true just before the backup or restore logic runs and false once its response is
            // available.
            get; set;
        }

        /// <summary>
        /// バックアップファイルパス
        /// </summary>
        public ReactivePropertySlim<string> BackupFilePath
        {
            // Enables BackupClick while it holds non-whitespace text; cleared after a successful
            // backup, which disables the command again.
            get; private set;
        }

        /// <summary>
        /// 復元ファイルパス
        /// </summary>
        public ReactivePropertySlim<string> RestoreFilePath
        {
            // Enables RestoreClick while it holds non-whitespace text; cleared after a successful
            // restore.
            get; private set;
        }

        /// <summary>
        /// 入場ボタン表示文字
        /// </summary>
        [Required]
        public ReactiveProperty<string> ButtonNameEnter
        {
            // The Required attribute is wired in through SetValidateAttribute, so an empty value
            // sets HasErrors and disables SaveButtonNameClick.
            get; private set;
        }

        /// <summary>
        /// 退場ボタン表示文字
        /// </summary>
        [Required]
        public ReactiveProperty<string> ButtonNameLeave
        {
            get; private set;
        }

        /// <summary>
        /// バックアップボタン押下
        /// </summary>
        public AsyncReactiveCommand BackupClick
        {
            get; private set;
        }

        /// <summary>
        /// 復元ボタン押下
        /// </summary>
        public AsyncReactiveCommand RestoreClick
        {
            get; private set;
        }

        /// <summary>
        /// ボタン表示名保存
        /// </summary>
        public ReactiveCommand SaveButtonNameClick
        {
            get; private set;
        }

        /// <summary>
        /// テスト用確認ダイアログ
        /// </summary>
        public IConfirmation TestConfirmation
        {
            // When set, it replaces the built dialog: it is raised only if it is a Confirmation,
            // and its Confirmed value alone decides whether to proceed.
            get; set;
        }

        /// <summary>
        /// テスト用ロジック単体機能テストリクエスト
        /// </summary>
        public Models.Interface.IRequest TestRequest
        {
            // When set, it is passed to the logic in place of the request built from the current
            // parameter.
            get; set;
        }

        /// <summary>
        /// テスト用ロジック単体機能テストレスポンス
        /// </summary>
        public Models.Interface.IResponse TestResponse
        {
            // When set, the logic's DoProcess is not called at all and this response is used as if
            // it had been returned.
            get; set;
        }

        /// <summary>
        /// 画面ID
        /// </summary>
        public string ScreenId
        {
            // Taken from the navigation parameters and compared in IsNavigationTarget.
            get; private set;
        }

        #endregion
        #region 通知リクエスト

        public InteractionRequest<Notification> MetroNotification
        {
            get; private set;
        } = new InteractionRequest<Notification>();

        /// <summary>
        /// Raised before backup or restore; Confirmed is read as soon as Raise returns, with no
        /// callback passed.
        /// </summary>
        public InteractionRequest<Confirmation> MetroConfirmation
        {
            get; private set;
        } = new InteractionRequest<Confirmation>();

        #endregion
        #region その他

        /// <summary>
        /// Owns every reactive property and command built in InitializeBindings.
        /// </summary>
        private CompositeDisposable _disposables_ = new CompositeDisposable();

        #endregion

        #endregion
        #region メソッド

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SettingsViewModel()
        {
            // Bindings are created here so every property is non-null before the view binds to it.
            InitializeBindings();
        }

        #region 画面共通イベントハンドラ

        /// <summary>
        /// 画面へ遷移してきた時に呼ばれます。
        /// </summary>
        /// <param name="navigationContext"></param>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The as cast yields null when the parameter is missing or not a string.
            ScreenId = navigationContext.Parameters["ScreenId"] as string;
            // A stored setting wins; if FindValue returns null, the built-in default label is
            // used.
            ButtonNameEnter.Value     = Models.Logics.CommonSetting.FindValue("ButtonNameEnter") ?? ViewConstants.DEFAULT_BUTTON_NAME_ENTER;
            ButtonNameLeave.Value     = Models.Logics.CommonSetting.FindValue("ButtonNameLeave") ?? ViewConstants.DEFAULT_BUTTON_NAME_LEAVE;
        }

        /// <summary>
        /// この画面が再利用かを返します。
        /// </summary>
        /// <param name="navigationContext"></param>
        /// <returns></returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Equal ids let Prism reuse this instance; two null ids also compare equal and return
            // true.
            return ScreenId == navigationContext.Parameters["ScreenId"] as string;
        }

        /// <summary>
        /// 画面を離れるときに呼ばれます。
        /// </summary>
        /// <param name="navigationContext"></param>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// リソースを破棄します。
        /// </summary>
        void IDisposable.Dispose()
        {
            // Implemented explicitly, so it is reachable only through an IDisposable reference.
            _disposables_.Dispose();
        }

        #endregion
        #region 「バックアップ」関連

        /// <summary>
        /// バックアップする
        /// </summary>
        internal async Task Backup_Click()
        {
            // Read once so the dialog text and the logic parameter use the same path even if the
            // bound value changes meanwhile.
            var    filePath             = BackupFilePath.Value;
            var    confirmationRequest  = TestConfirmation ?? new Confirmation { Title   = "バックアップ作成の確認", Content = $"バックアップファイル {Environment.NewLine}{System.IO.Path.GetFileName(filePath)}{Environment.NewLine}を作成します。よろしいですか？{Environment.NewLine}{Environment.NewLine}〔OK〕押下後、処理に数分程度の時間がかかります。完了メッセージが出るまでお待ちください。" };

            SystemSounds.Asterisk.Play();
            // A test confirmation that is not a Confirmation skips the dialog entirely.
            if (confirmationRequest is Confirmation confirmation)
            {
                MetroConfirmation.Raise(confirmation);
            }

            // Cancelling returns before the progress ring is shown, leaving the path and the ring
            // unchanged.
            if (confirmationRequest.Confirmed == false)
            {
                return;
            }

            ProgressRingVisible.Value = true;
            var parameter = new Models.Logics.SettingsViewBackup.Parameter
            {
                FilePath = filePath
            };

            var logic = new Models.Logics.SettingsViewBackup();

            var request     = TestRequest       ?? new Models.Logics.Request { Parameter  = parameter };
            var response    = default(Models.Interface.IResponse);

            if (TestResponse != null)
            {
                response  = TestResponse;
            }

            else
            {
                // Task.Run keeps the UI thread free; the code after await goes on to update bound
                // properties and raise notifications.
                response  = await Task.Run(() => logic.DoProcess(request));
            }

            ProgressRingVisible.Value = false;

            #region エラー

            // Errors are reported independently of IsSucceed, so an error notice can be followed
            // by a completion notice if the logic reports both.
            if(response.Errors.Count > 0)
            {
                var    sb = new StringBuilder();

                // Only the file-open error gets an explanatory line; any other code shows up only
                // as a number in the title.
                if (response.Errors.Contains(Models.Logics.Error.SETTINGS_VIEW_BACKUP_FILE_OPEN_FAILED))
                {
                    sb.AppendLine("ファイルのオープンに失敗しました。");
                }

                SystemSounds.Hand.Play();
                // The title lists distinct error codes as integers, e.g. errors with values 3, 3
                // and 5 produce "3, 5"; the cast requires Errors to be a List<Error>.
                MetroNotification.Raise(new Notification
                {
                    Title   = $"バックアップ作成処理時、エラーが発生しました（エラー番号：{string.Join(", ", ((List<Models.Logics.Error>)response.Errors).ConvertAll(x => ((int)x).ToString()).Distinct())} ）",
                    Content = $"{sb.ToString()}"
                });
            }

            // A failed response ends here, after any error notice has already been shown.
            if (response.IsSucceed == false)
            {
                return;
            }

            var    result = (Models.Logics.SettingsViewBackup.Result)response.Result;

            SystemSounds.Asterisk.Play();
            // Clearing the path makes the CanExecute source false, so the same backup cannot be
            // started again without choosing a path.
            BackupFilePath.Value = string.Empty;
            MetroNotification.Raise(new Notification
            {
                Title   = $"バックアップ作成処理が完了しました",
                Content = $"{result.OutputFileName}{Environment.NewLine}にデータを出力しました。"
            });
            #endregion
        }

        #endregion
        #region 「復元」関連

        /// <summary>
        /// 復元する
        /// </summary>
        internal async Task Restore_Click()
        {
            var    filePath             = RestoreFilePath.Value;
            var    confirmationRequest  = TestConfirmation ?? new Confirmation { Title   = "データ復元の確認", Content = $"現在のデータを全て消去し、バックアップファイル {Environment.NewLine}{System.IO.Path.GetFileName(filePath)}{Environment.NewLine}で上書きします。よろしいですか？{Environment.NewLine}{Environment.NewLine}〔OK〕押下後、処理に数分程度の時間がかかります。完了メッセージが出るまでお待ちください。" };

            SystemSounds.Asterisk.Play();
            if (confirmationRequest is Confirmation confirmation)
            {
                MetroConfirmation.Raise(confirmation);
            }

            if (confirmationRequest.Confirmed == false)
            {
                return;
            }

            ProgressRingVisible.Value = true;
            // The user limit of 40 is also written into the error message below, so both must
            // change together.
            var parameter = new Models.Logics.SettingsViewRestore.Parameter
            {
                FilePath                = filePath,
                UserRegistrationMaxCount = 40
            };

            var logic = new Models.Logics.SettingsViewRestore();

            var request     = TestRequest       ?? new Models.Logics.Request { Parameter  = parameter };
            var response    = default(Models.Interface.IResponse);

            if (TestResponse != null)
            {
                response  = TestResponse;
            }

            else
            {
                response  = await Task.Run(() => logic.DoProcess(request));
            }

            ProgressRingVisible.Value = false;

            #region エラー

            if(response.Errors.Count > 0)
            {
                var    sb = new StringBuilder();

                // Each error present appends its own lines, so several messages can appear
                // together in one notification.
                if (response.Errors.Contains(Models.Logics.Error.SETTINGS_VIEW_RESTORE_FILE_EXTENSION_NOT_SUPPORTED))
                {
                    sb.AppendLine($"ファイル名の拡張子が正しくありません。");
                }

                if (response.Errors.Contains(Models.Logics.Error.SETTINGS_VIEW_RESTORE_FILE_OPEN_FAILED))
                {
                    sb.AppendLine($"ファイルのオープンに失敗しました。");
                }

                if (response.Errors.Contains(Models.Logics.Error.SETTINGS_VIEW_RESTORE_SHEET_NAME_INVALID))
                {
                    sb.AppendLine($"ファイルのシート名が正しくない、もしくは");
                    sb.AppendLine($"シートに見出し行がありません。");
                }

                if (response.Errors.Contains(Models.Logics.Error.SETTINGS_VIEW_RESTORE_HEADER_COLUMN_NAME_INVALID))
                {
                    sb.AppendLine($"見出し行の項目名が正しくありません。");
                }

                if (response.Errors.Contains(Models.Logics.Error.SETTINGS_VIEW_RESTORE_USER_REGISTRATION_MAX_COUNT_OVER))
                {
                    // The limit is an interpolated literal, not the parameter value.
                    sb.AppendLine($"登録可能ユーザー数 {40} を超えたため、処理を中止しました。");
                    sb.AppendLine($"（タッチ・レコーダー（フリーソフト版） の上限に達しました）");
                }

                SystemSounds.Hand.Play();
                MetroNotification.Raise(new Notification
                {
                    Title   = $"データ復元処理時、エラーが発生しました（エラー番号：{string.Join(", ", ((List<Models.Logics.Error>)response.Errors).ConvertAll(x => ((int)x).ToString()).Distinct())} ）",
                    Content = $"{sb.ToString()}"
                });
            }

            if (response.IsSucceed == false)
            {
                return;
            }

            var    result = (Models.Logics.SettingsViewRestore.Result)response.Result;

            SystemSounds.Asterisk.Play();
            RestoreFilePath.Value = string.Empty;
            // Labels are re-read the same way as in OnNavigatedTo, so the screen shows whatever
            // values are stored after the restore.
            ButtonNameEnter.Value = Models.Logics.CommonSetting.FindValue("ButtonNameEnter") ?? ViewConstants.DEFAULT_BUTTON_NAME_ENTER;
            ButtonNameLeave.Value = Models.Logics.CommonSetting.FindValue("ButtonNameLeave") ?? ViewConstants.DEFAULT_BUTTON_NAME_LEAVE;
            MetroNotification.Raise(new Notification
            {
                Title   = $"データ復元処理が完了しました",
                Content = $"バックアップファイル{Environment.NewLine}{result.RestoreFileName}{Environment.NewLine}からデータを復旧しました。"
            });
            #endregion
        }

        #endregion
        #region 「ボタン表示名保存」関連
 
        /// <summary>
        /// ボタン表示名を保存する
        /// </summary>
        private void SaveButtonName_Click()
        {
            // Saves whatever the two bound labels hold; the command is enabled only while both
            // pass validation.
            var    parameter = new Models.Logics.SettingsViewSaveButtonName.Parameter
            {
                ButtonNameEnter     = ButtonNameEnter.Value,
                ButtonNameLeave     = ButtonNameLeave.Value
            };

            var logic = new Models.Logics.SettingsViewSaveButtonName();


            var request     = TestRequest       ?? new Models.Logics.Request { Parameter    = parameter };

            // With a test response set, nothing is saved; the logic result is never checked and no
            // error is shown either way.
            if (TestResponse             == null)
            {
                logic.DoProcess(request);
            }

            // The confirmation sound plays whether or not DoProcess ran.
            SystemSounds.Asterisk.Play();

        }

        #endregion
        #region バインディング初期化

        /// <summary>
        /// Properties must be created before the commands, because each command's CanExecute is
        /// derived from them; backup and restore are enabled by a non-blank path, while saving
        /// labels starts enabled and stays enabled only while both labels have no validation
        /// errors.
        /// </summary>
        private void InitializeBindings()
        {
            // プログレスリング表示制御
            ProgressRingVisible     = new ReactivePropertySlim<bool>(false, ReactivePropertyMode.Default) .AddTo(_disposables_);
            // バックアップファイルパス
            BackupFilePath          = new ReactivePropertySlim<string>(null, ReactivePropertyMode.Default) .AddTo(_disposables_);
            // 復元ファイルパス
            RestoreFilePath         = new ReactivePropertySlim<string>(null, ReactivePropertyMode.Default) .AddTo(_disposables_);
            // 入場ボタン表示文字
            ButtonNameEnter         = new ReactiveProperty<string>() .SetValidateAttribute(() => ButtonNameEnter) .AddTo(_disposables_);
            // Default shown until OnNavigatedTo replaces it with the stored value.
            ButtonNameEnter.Value   = ViewConstants.DEFAULT_BUTTON_NAME_ENTER;
            // 退場ボタン表示文字
            ButtonNameLeave         = new ReactiveProperty<string>() .SetValidateAttribute(() => ButtonNameLeave) .AddTo(_disposables_);
            // Same default-then-navigation order as the enter label.
            ButtonNameLeave.Value   = ViewConstants.DEFAULT_BUTTON_NAME_LEAVE;

            #region コマンドの設定
            // バックアップボタン押下
            BackupClick             = BackupFilePath.Select(x => { return !string.IsNullOrWhiteSpace(x); }) .ToAsyncReactiveCommand() .AddTo(_disposables_).WithSubscribe(Backup_Click);
            // 復元ボタン押下
            RestoreClick            = RestoreFilePath.Select(x => { return !string.IsNullOrWhiteSpace(x); }) .ToAsyncReactiveCommand() .AddTo(_disposables_).WithSubscribe(Restore_Click);
            // ボタン表示名保存
            SaveButtonNameClick     = new[] {ButtonNameEnter.ObserveHasErrors, ButtonNameLeave.ObserveHasErrors } .CombineLatestValuesAreAllFalse() .ToReactiveCommand(true) .AddTo(_disposables_).WithSubscribe(SaveButtonName_Click);

            #endregion
        }

        #endregion

        #endregion 
    }
}
