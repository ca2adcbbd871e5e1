/*
 * Drives the tap-recording screen: an Enter or Leave command first reads a FeliCa card ID when
 * none is present, then records a touch for that ID with the pressed button's label, and writes
 * timestamped lines to a message log. Reactive properties created in InitializeBindings carry the
 * labels, card ID, progress-ring state and log to the view, and all of them plus both commands
 * share one CompositeDisposable. Navigation supplies the ScreenId and reloads the labels from
 * settings, and construction prunes old touch records.
 */
using System;
using System.Threading.Tasks;

using ClosedXML.Excel;

using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;

using System.ComponentModel.DataAnnotations;
using TouchRecorder.Models.Logics;
using TouchRecorder.Models.Interface;
using TouchRecorder.Models.Entities;

namespace TouchRecorder.ViewModels
{
	public class MainViewModel : IDisposable, INavigationAware
	{
		#region 公開プロパティ

		public ReactivePropertySlim<bool> ProgressRingVisible { get; set; }
		public ReactivePropertySlim<string> ButtonNameEnter { get; private set; }
		public ReactivePropertySlim<string> ButtonNameLeave { get; private set; }
		public ReactivePropertySlim<string> FelicaId { get; private set; }
		public ReactivePropertySlim<string> Message { get; private set; }

		#endregion


		#region 公開デリゲートプロパティ

		public AsyncReactiveCommand EnterClick { get; private set; }
		public AsyncReactiveCommand LeaveClick { get; private set; }

		#endregion


		#region テスト用公開プロパティ

		public IRequest TestRequest { get; set; }
		public IResponse TestResponse { get; set; }

		#endregion


		#region このクラスに公開プロパティ

		public string ScreenId { get; private set; }

		#endregion


		#region INavigationAwareの実装

		public void OnNavigatedTo(NavigationContext navigationContext)
		{
			// ScreenId comes from the "ScreenId=..." parameter built by MainWindowViewModel and is
			// compared later in IsNavigationTarget.
			ScreenId = navigationContext.Parameters["ScreenId"] as string;

			// Settings are re-read on every navigation, so a changed label shows the next time the
			// screen opens; the fallback applies only when FindValue returns null, so an
			// empty-string setting is kept.
			ButtonNameEnter.Value = CommonSetting.FindValue("ButtonNameEnter") ?? ViewConstants.DEFAULT_BUTTON_NAME_ENTER;
			ButtonNameLeave.Value = CommonSetting.FindValue("ButtonNameLeave") ?? ViewConstants.DEFAULT_BUTTON_NAME_LEAVE;
		}

		public bool IsNavigationTarget(NavigationContext navigationContext)
		{
			// Returning true lets Prism reuse this instance when the same screen is requested
			// again; a missing parameter gives null, which equals a ScreenId that was never set.
			return this.ScreenId == (navigationContext.Parameters["ScreenId"] as string);
		}


		public void OnNavigatedFrom(NavigationContext navigationContext)
		{
		}

		#endregion


		#region IDisposableの実装

		CompositeDisposable _disposables_ = new CompositeDisposable();

		void IDisposable.Dispose()
		{
			this._disposables_.Dispose();
		}
		#endregion


		#region コンストラクタ

		public MainViewModel()
		{
			// Must run first, because every property is null until created there and the log line
			// below writes to Message.
			InitializeBindings();

			// Pruning runs once per construction, before any tap is recorded; the record limit
			// passed in is also the number shown in the log line.
			int deleteCount = CommonTouchRecord.DeleteOldRecords(ViewConstants.TOUCH_RECORD_MAX_COUNT);
			AppendMessageWithTimeStamp(string.Format("タッチ記録の最大保有件数 {0:#,0} より古い記録を削除しました。削除件数：{1:#,0}", ViewConstants.TOUCH_RECORD_MAX_COUNT, deleteCount));
		}

		#endregion

		#region 内部で使用する関数

		#region EnterClick

		/// <summary>
		/// Enter_Click
		/// </summary>
		/// <returns></returns>
		private async Task Enter_Click()
		{
			// カード情報の読取
			if (string.IsNullOrWhiteSpace(FelicaId.Value))
			{
				// An ID already in FelicaId skips the card read; a value of only whitespace counts
				// as empty.
				await ReadFelica();
			}

			// タッチ記録
			{
				var param = new MainViewRecordTouchTime.Parameter()
				{
					FelicaIdm = this.FelicaId.Value,
					ButtonName = this.ButtonNameEnter.Value,
				};
				var logic = new MainViewRecordTouchTime();

				// A non-null TestRequest replaces the built parameter and a non-null TestResponse
				// skips DoProcess entirely; the same two properties also replace the card read in
				// ReadFelica.
				var req = this.TestRequest ?? new Request() { Parameter = param };
				IResponse res = this.TestResponse ?? logic.DoProcess(req);
				if (res.IsSucceed)
				{
					ShowTouchResult((MainViewRecordTouchTime.Result)res.Result);
				}

				// ユーザー情報と入退場ボタンをクリア
				this.FelicaId.Value = string.Empty;
			}
		}
		#endregion


		#region LeaveClick

		/// <summary>
		/// Leave_Click
		/// </summary>
		/// <returns></returns>
		private async Task Leave_Click()
		{
			// カード情報の読取
			if (string.IsNullOrWhiteSpace(FelicaId.Value))
			{
				// Same flow as Enter_Click; only the button label handed to the record logic
				// differs.
				await ReadFelica();
			}

			// タッチ記録
			{
				var param = new MainViewRecordTouchTime.Parameter()
				{
					FelicaIdm = this.FelicaId.Value,
					ButtonName = this.ButtonNameLeave.Value,
				};
				var logic = new MainViewRecordTouchTime();

				var req = this.TestRequest ?? new Request() { Parameter = param };
				IResponse res = this.TestResponse ?? logic.DoProcess(req);
				if (res.IsSucceed)
				{
					ShowTouchResult((MainViewRecordTouchTime.Result)res.Result);
				}

				// ユーザー情報と入退場ボタンをクリア
				this.FelicaId.Value = string.Empty;
			}
		}

		#endregion

		#region ReadFelica
		/// <summary>
		/// カード情報の読取
		/// </summary>
		/// <returns></returns>
		internal async Task ReadFelica()
		{
			this.ProgressRingVisible.Value = true;

			int pollingCount;
			// A missing or non-numeric MainViewFelicaPollingCount setting falls back to 100 polls.
			if (!int.TryParse(AppConfig.GetValue(AppConfig.Key.MainViewFelicaPollingCount), out pollingCount))
			{
				pollingCount = 100;
			}
			var logic = new CommonReadFelica();
			var req = this.TestRequest ?? new Request()
			{
				Parameter = new CommonReadFelica.Parameter()
				{
					PollingCount = pollingCount
				}
			};

			// The card read runs on a thread-pool thread through Task.Run, so the UI thread stays
			// free to show the progress ring while polling.
			IResponse res = this.TestResponse ?? await Task.Run(() => { return logic.DoProcess(req); });

			this.ProgressRingVisible.Value = false;

			// カード情報の読取成功時に FelicaIdm をテキストボックスに表示
			if (res.IsSucceed)
			{
				System.Media.SystemSounds.Asterisk.Play();

				var result = (CommonReadFelica.Result)res.Result;
				this.FelicaId.Value = result.Idm;
			}
			else
			{
				System.Media.SystemSounds.Hand.Play();

				// On failure FelicaId stays empty and the reader's message goes to the log.
				AppendMessageWithTimeStamp(res.Message);
			}
		}
		#endregion

		/// <summary>
		/// 検索で見つかったタッチ記録を表示します
		/// </summary>
		/// <param name="_result"></param>
		private void ShowTouchResult(MainViewRecordTouchTime.Result _result)
		{
			var touchRecord = _result.TouchRecord;

			// タッチ記録したボタン名を表示
			this.AppendMessageWithTimeStamp("「" + touchRecord.SelectedButton + "」 を記録しました。" +
				"カード識別番号：" + touchRecord.FelicaId);

			// An empty UserName is treated as an unregistered card, so a second line asks for card
			// registration.
			if (string.IsNullOrEmpty(touchRecord.UserName))
			{
				this.AppendMessageWithTimeStamp("読み取ったカード識別番号 " + touchRecord.FelicaId + " はシステムに登録されていません。カード登録を行ってください。");
			}
		}

		/// <summary>
		/// メッセージの書き込み
		/// </summary>
		/// <param name="_msg"></param>
		private void AppendMessageWithTimeStamp(string _msg)
		{
			// New entries are prepended so the newest is on top: with Message "t1 A" and new text
			// B the value becomes "t2 B", a line break, then "t1 A"; the break is added only when
			// earlier text exists, so the first entry has no leading blank line.
			string msg = this.Message.Value;
			if (!string.IsNullOrEmpty(msg))
			{
				msg = Environment.NewLine + msg;
			}
			msg = DateTime.Now.ToString() + " " + _msg + msg;

			this.Message.Value = msg;
		}

		#endregion


		#region プロパティ初期化

		private void InitializeBindings()
		{
			#region プロパティ設定

			// DistinctUntilChanged suppresses a notification when a value is set to what it
			// already holds; each property joins _disposables_ so one Dispose releases them all.
			this.ProgressRingVisible = new ReactivePropertySlim<bool>(mode: ReactivePropertyMode.DistinctUntilChanged).AddTo(this._disposables_);
			this.ButtonNameEnter = new ReactivePropertySlim<string>(mode: ReactivePropertyMode.DistinctUntilChanged).AddTo(this._disposables_);
			// These defaults cover the time before OnNavigatedTo reloads the labels from settings.
			this.ButtonNameEnter.Value = ViewConstants.DEFAULT_BUTTON_NAME_ENTER;
			this.ButtonNameLeave = new ReactivePropertySlim<string>(mode: ReactivePropertyMode.DistinctUntilChanged).AddTo(this._disposables_);
			this.ButtonNameLeave.Value = ViewConstants.DEFAULT_BUTTON_NAME_LEAVE;
			this.FelicaId = new ReactivePropertySlim<string>(mode: ReactivePropertyMode.DistinctUntilChanged).AddTo(this._disposables_);
			this.Message = new ReactivePropertySlim<string>(mode: ReactivePropertyMode.DistinctUntilChanged).AddTo(this._disposables_);

			#endregion

			#region デリゲートプロパティ設定

			// AsyncReactiveCommand cannot execute again while Enter_Click is still awaiting, so a
			// second press cannot start a parallel read.
			this.EnterClick = new AsyncReactiveCommand()
				.AddTo(this._disposables_)
				.WithSubscribe(Enter_Click)
				;
			this.LeaveClick = new AsyncReactiveCommand()
				.AddTo(this._disposables_)
				.WithSubscribe(Leave_Click)
				;

			#endregion
		}
		#endregion
	}
}
