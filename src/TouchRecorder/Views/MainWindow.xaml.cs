/*
 * Hosts the main window. Once the window has loaded, it shows MainView in the content region, and
 * it passes each menu selection change to the view model's ListBoxSelectionChanged command.
 */
using System.Windows;

using Prism.Regions;

using TouchRecorder.ViewModels;

using MahApps.Metro.Controls;

namespace TouchRecorder.Views
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        public MainWindow()
        {
            this.InitializeComponent();

            this.Loaded += (_, __) =>
            {
                var regionManager = RegionManager.GetRegionManager(this);
                // The view's type name is passed, so MainView must be registered for navigation
                // under exactly that name.
                regionManager.RequestNavigate("ContentRegion", nameof(MainView));
            };
        }

        /// <summary>
        /// メニューの選択変更をビューモデルのコマンドへ渡します
        /// </summary>
        private void ListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ((MainWindowViewModel)this.DataContext).ListBoxSelectionChanged.Execute();
        }
    }
}
