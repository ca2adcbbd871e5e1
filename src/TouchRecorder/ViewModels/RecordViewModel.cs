/*
 * Drives the record screen: date-range searches fill a grid of touch records, and the grid's rows
 * can be exported to a file, each through a logic object run on a worker thread.
 * InitializeBindings, called from the constructor, creates every reactive property and both
 * commands and registers them in one CompositeDisposable that Dispose releases. Navigating to the
 * screen stores its screen ID and starts a search at once. Both handlers share ProgressRingVisible
 * as a busy flag and MetroNotification for messages, and both accept a preset request or response
 * in place of the one they would build or compute.
 */
using Prism.Interactivity.InteractionRequest;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using TouchRecorder.Models.Entities;
using TouchRecorder.Models.Interface;
using TouchRecorder.Models.Logics;

namespace TouchRecorder.ViewModels
{
    /// <summary>
    /// 記録画面のビューモデルクラス
    /// </summary>
    public class RecordViewModel : IDisposable, INavigationAware
    {
        #region プロパティ
        
        /// <summary>
        /// ProgressRingを表示するか否か
        /// </summary>
        public ReactivePropertySlim<bool> ProgressRingVisible { get; set; }

        /// <summary>
        /// データグリッドのソース
        /// </summary>
        public ReactiveCollection<TouchRecord> DataGridItemsSource { get; private set; }

        /// <summary>
        /// 検索条件テキストボックスの期限日（Fromの値）
        /// </summary>
        public ReactivePropertySlim<DateTime?> SearchConditionsTextDueDateFrom { get; private set; }

        /// <summary>
        /// 検索条件テキストボックスの期限日（Toの値）
        /// </summary>
        public ReactivePropertySlim<DateTime?> SearchConditionsTextDueDateTo { get; private set; }

        /// <summary>
        /// データ出力先ファイルパス
        /// </summary>
        public ReactivePropertySlim<string> ExportFilePath { get; private set; }

        /// <summary>
        /// 通知用リクエスト
        /// </summary>
        public InteractionRequest<Notification> MetroNotification { get; private set; } = new InteractionRequest<Notification>();

        /// <summary>
        /// 「検索」ボタンの押下用のコマンド
        /// </summary>
        public AsyncReactiveCommand SearchClick { get; private set; }

        /// <summary>
        /// 「エクスポート」ボタンの押下用のコマンド
        /// </summary>
        public AsyncReactiveCommand ExportClick { get; private set; }

        /// <summary>
        /// 解放処理用
        /// </summary>
        private CompositeDisposable _disposables_ = new CompositeDisposable();

        /// <summary>
        /// When set, search and export both send this request instead of the one built from the
        /// screen's fields.
        /// </summary>
        public IRequest TestRequest { get; set; }

        /// <summary>
        /// When set, search and export skip their logic and use this response directly.
        /// </summary>
        public IResponse TestResponse { get; set; }

        /// <summary>
        /// Taken from the "ScreenId" navigation parameter and compared in IsNavigationTarget to
        /// decide whether this instance is reused.
        /// </summary>
        public string ScreenId { get; private set; }
        #endregion

        #region IDisposable（IDisposableインターフェイスの実装）

        /// <summary>
        /// Releases every property, the collection and both commands registered in
        /// InitializeBindings.
        /// </summary>
        void IDisposable.Dispose() => _disposables_.Dispose();
        #endregion

        #region INavigationAware（INavigationAwareインターフェイスの実装）

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The "as" cast leaves ScreenId null when the parameter is missing or not a string.
            ScreenId = navigationContext.Parameters["ScreenId"] as string;

            // Runs an initial search with whatever dates are set; Search_Click reports its own
            // failures through a notification.
            Search_Click();
        }

        /// <summary>
        /// True only when the incoming ScreenId equals the stored one, so Prism reuses this view
        /// model for the same screen; two null IDs also count as equal.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // 遷移先のコントローラーを再利用する
            return ScreenId == navigationContext.Parameters["ScreenId"] as string;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext) { }
        #endregion

        public RecordViewModel()
        {
            // Bindings must exist before any navigation callback, since OnNavigatedTo uses the
            // properties immediately.
            this.InitializeBindings();
        }

        internal async Task Search_Click()
        {
            try
            {
                this.ProgressRingVisible.Value = true;

                var parameter = new RecordViewSearch.Parameter
                {
                    DueDateFrom = this.SearchConditionsTextDueDateFrom.Value,
                    DueDateTo = this.SearchConditionsTextDueDateTo.Value
                };

                var logic = new RecordViewSearch();
                var request = this.TestRequest ?? new Request { Parameter = parameter };

                var response = default(IResponse);
                // Task.Run keeps the UI responsive during DoProcess, and the await resumes on the
                // UI context so the grid updates below run there.
                if (this.TestResponse == null) response = await Task.Run(() => logic.DoProcess(request));
                else response = this.TestResponse;

                // The busy indicator is cleared here, and in the catch below when the search throws.
                this.ProgressRingVisible.Value = false;
                // The grid is emptied even when the response reports failure, which also disables
                // ExportClick through its Count binding.
                this.DataGridItemsSource.Clear();

                if (response.IsSucceed)
                {
                    var result = (RecordViewSearch.Result)response.Result;

                    foreach (var _ in result.TouchRecords)
                    {
                        this.DataGridItemsSource.Add(_);
                    }
                }
            }
            catch
            {
                // Any exception while building, running or reading the search ends here, so the
                // busy flag is reset again.
                this.ProgressRingVisible.Value = false;
                System.Media.SystemSounds.Hand.Play();

                this.MetroNotification.Raise(new Notification
                {
                    Title = "データの検索時にエラーが発生しました",
                    Content = "申し訳ございません。プログラムの実装に誤りがあるようです。ご報告いただければ幸いです。"
                });
            }
        }

        /// <summary>
        /// Exports a snapshot of the grid rows to ExportFilePath through RecordViewExport, then
        /// reports errors and success in separate notifications.
        /// </summary>
        internal async Task Export_Click()
        {
            try
            {
                // A blank or whitespace-only path returns before the busy flag is set, so nothing
                // needs resetting.
                if (string.IsNullOrWhiteSpace(this.ExportFilePath.Value)) return;

                this.ProgressRingVisible.Value = true;

                // ToList copies the rows at this moment, so later grid changes do not alter what
                // the background export reads.
                var parameter = new RecordViewExport.Parameter
                {
                    FilePath = this.ExportFilePath.Value,
                    TouchRecords = this.DataGridItemsSource.ToList(),
                };

                var logic = new RecordViewExport();
                var request = this.TestRequest ?? new Request { Parameter = parameter };

                var response = default(IResponse);
                if (this.TestResponse == null) response = await Task.Run(() => logic.DoProcess(request));
                else response = this.TestResponse;

                this.ProgressRingVisible.Value = false;

                // The error and success checks are independent, and each raises its own
                // notification when its condition holds.
                if (response.Errors.Count > 0)
                {
                    var builder = new StringBuilder();
                    // Only the file-open failure gets a message; other codes appear only as
                    // numbers in the title, with empty content.
                    if(response.Errors.Contains(Error.RECORD_VIEW_EXPORT_FILE_OPEN_FAILED))
                    {
                        builder.AppendLine("ファイルのオープンに失敗しました。");
                    }

                    System.Media.SystemSounds.Hand.Play();

                    // The title lists each distinct error code once as an integer joined with ",
                    // ", so two entries with the same code show a single number.
                    this.MetroNotification.Raise(new Notification
                    {
                        Title = $"データのエクスポート時、エラーが発生しました（エラー番号：{string.Join(", ", ((System.Collections.Generic.List<Error>)response.Errors).ConvertAll(_ => ((int)_).ToString()).Distinct())} ）",
                        Content = $"{builder.ToString()}"
                    });
                }

                if (response.IsSucceed)
                {
                    var result = (RecordViewExport.Result)response.Result;

                    System.Media.SystemSounds.Asterisk.Play();
                    
                    this.MetroNotification.Raise(new Notification
                    {
                        Title = $"データのエクスポート完了",
                        Content = $"{result.OutputFileName}{Environment.NewLine}にデータを出力しました。"
                    });
                }
            }
            catch
            {
                // An exception can occur after the busy flag was set, so it is cleared here too.
                this.ProgressRingVisible.Value = false;
                System.Media.SystemSounds.Hand.Play();

                this.MetroNotification.Raise(new Notification
                {
                    Title = $"データのエクスポート時、エラーが発生しました",
                    Content = $"申し訳ございません。プログラムの実装に誤りがあるようです。ご報告いただければ幸いです。"
                });
            }
        }

        #region Private

        private void InitializeBindings()
        {
            // Default mode pushes the current value to new subscribers and skips repeated equal
            // values, giving CombineLatest below an initial state.
            this.ProgressRingVisible = new ReactivePropertySlim<bool>(mode: ReactivePropertyMode.Default).AddTo(this._disposables_);

            this.DataGridItemsSource = new ReactiveCollection<TouchRecord>().AddTo(this._disposables_);
            this.SearchConditionsTextDueDateFrom = new ReactivePropertySlim<DateTime?>(mode: ReactivePropertyMode.Default).AddTo(this._disposables_);
            this.SearchConditionsTextDueDateTo = new ReactivePropertySlim<DateTime?>(mode: ReactivePropertyMode.Default).AddTo(this._disposables_);
            this.ExportFilePath = new ReactivePropertySlim<string>(mode: ReactivePropertyMode.Default).AddTo(this._disposables_);
            
            // Search is enabled when at least one date is set: From set and To empty gives (true,
            // false), and Any yields true; both empty disables it. The command also stays disabled
            // while Search_Click runs.
            this.SearchClick
                = new[]
                {
                    this.SearchConditionsTextDueDateFrom.Select(_ => _.HasValue),
                    this.SearchConditionsTextDueDateTo.Select(_ => _.HasValue)
                }
                .CombineLatest(xs => xs.Any(_ => _))
                .ToAsyncReactiveCommand()
                .AddTo(this._disposables_)
                .WithSubscribe(this.Search_Click);

            // Export is enabled only while the grid has rows, re-evaluated whenever Count changes,
            // such as through the Clear and Add calls in Search_Click.
            this.ExportClick
                = this.DataGridItemsSource
                .ObserveProperty(_ => _.Count)
                .Select(_ => _ > 0)
                .ToAsyncReactiveCommand()
                .AddTo(_disposables_)
                .WithSubscribe(this.Export_Click);
        }
        #endregion
    }
}
