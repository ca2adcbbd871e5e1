/*
 * Prepares the application before any screen appears. It creates the database schema, registers
 * the five views for navigation by type name, and attaches the region manager to the main window,
 * which is then shown.
 */
using System.Windows;

using Prism.Regions;

using TouchRecorder.Models.DbAccess;
using TouchRecorder.ViewModels;
using TouchRecorder.Views;

namespace TouchRecorder
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // 画面が読む前にモデルからテーブルを作成する（マイグレーションは無い）
            using (var db = new EfDbContext())
            {
                // EnsureCreated does nothing to a database that already exists, so model changes
                // are not applied to an existing file.
                db.Database.EnsureCreated();
            }

            var regionManager = new RegionManager();
            regionManager.RegisterForNavigation<MainView>();
            regionManager.RegisterForNavigation<RecordView>();
            regionManager.RegisterForNavigation<UserView>();
            regionManager.RegisterForNavigation<CardView>();
            regionManager.RegisterForNavigation<SettingsView>();

            var window = new MainWindow { DataContext = new MainWindowViewModel(regionManager) };
            // Attaching the manager to the window lets the window's elements reach it through the
            // attached property.
            RegionManager.SetRegionManager(window, regionManager);
            window.Show();
        }
    }
}
