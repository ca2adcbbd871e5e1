/*
 * Backs the main window: builds the title from the assembly file version, exposes a fixed menu of
 * five screens, and on selection asks Prism's region manager to show the chosen view in
 * "ContentRegion". The selected item's ViewName serves both as the navigation target and as the
 * ScreenId parameter the target view model reads. The reactive properties and the command share
 * one CompositeDisposable released by Dispose.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;

using ClosedXML.Excel;

using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace TouchRecorder.ViewModels
{
	public class MainWindowViewModel : BindableBase, IDisposable
	{
		#region メンバ変数

		IRegionManager _regionManager_;

		CompositeDisposable _disposables_ = new CompositeDisposable();
		void IDisposable.Dispose()
		{
			this._disposables_.Dispose();
		}

		#endregion

		#region 公開プロパティ

		public ReactivePropertySlim<string> WindowTitle { get; private set; }
		public ReadOnlyCollection<ScreenItem> ListBoxItemsSource { get; private set; }
		public ReactivePropertySlim<ScreenItem> ListBoxSelectedItem { get; private set; }

		#endregion

		#region AsyncデリゲートCommandプロパティ

		public ReactiveCommand ListBoxSelectionChanged { get; private set; }

		#endregion

		#region コンストラクタ

		/// <summary>
		/// Leaves the region manager and every property unset; only the other constructor builds
		/// the bindings.
		/// </summary>
		public MainWindowViewModel()
		{
		}

		public MainWindowViewModel(IRegionManager _regionManager)
		{
			this._regionManager_ = _regionManager;

			InitializeBindings();
		}
		#endregion

		#region 呼び出された時に実行する処理

		/// <summary>
		/// メニュー一覧のリストボックスで画面が変わった時の処理
		/// </summary>
		void ListBox_SelectionChanged()
		{
			// ViewName is both the view key and the ScreenId value that MainViewModel compares in
			// IsNavigationTarget to reuse an open instance.
			var screenId = ListBoxSelectedItem.Value.ViewName;
			// A string such as "ScreenId=MainView" is parsed as a query into one parameter named
			// ScreenId.
			_regionManager_.RequestNavigate("ContentRegion", screenId, new NavigationParameters("ScreenId=" + screenId));
		}
		#endregion

		#region プロパティ初期化
		void InitializeBindings()
		{
			#region プロパティ初期化

			this.WindowTitle = new ReactivePropertySlim<string>(mode: ReactivePropertyMode.DistinctUntilChanged).AddTo(this._disposables_);
			this.WindowTitle.Value = ViewConstants.WINDOW_TITLE + " ver." + string.Join(".", FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion.Split('.').Take(3));
			this.ListBoxSelectedItem = new ReactivePropertySlim<ScreenItem>(mode: ReactivePropertyMode.DistinctUntilChanged).AddTo(this._disposables_);
			// The list is wrapped read-only, so menu entries cannot be added or removed through
			// this property.
			this.ListBoxItemsSource = new ReadOnlyCollection<ScreenItem>(CreateScreenItemList());

			#endregion

			#region デリゲートプロパティ初期化
			#region ListBoxSelectionChangedプロパティ

			// ListBoxの変更
			this.ListBoxSelectionChanged = new ReactiveCommand()
				.AddTo(this._disposables_)
				.WithSubscribe(ListBox_SelectionChanged)
				;
			#endregion
			#endregion
		}
		public class ScreenItem
		{
			public string DisplayName { get; set; }
			public string ViewName { get; set; }
		}

		private List<ScreenItem> CreateScreenItemList()
		{
			return new List<ScreenItem>
			{
				new ScreenItem {
					// The leading full-width space and the line break split each label across two
					// indented lines.
					DisplayName = "　メイン" + Environment.NewLine + "　画面",
					ViewName = "MainView",
				},
				new ScreenItem {
					DisplayName = "　タッチ" + Environment.NewLine + "　状況",
					ViewName = "RecordView",
				},
				new ScreenItem {
					DisplayName = "　ユーザー" + Environment.NewLine + "　登録",
					ViewName = "UserView",
				},
				new ScreenItem {
					DisplayName = "　カード" + Environment.NewLine + "　登録",
					ViewName = "CardView",
				},
				new ScreenItem {
					DisplayName = "　設定" + Environment.NewLine + "　画面",
					ViewName = "SettingsView",
				},
			};
		}
		#endregion
	}
}
