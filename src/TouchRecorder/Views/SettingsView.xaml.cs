/*
 * Loads the settings screen and joins its view model's notification and confirmation requests to
 * message boxes. The XAML must set a SettingsViewModel as DataContext during InitializeComponent,
 * or the cast fails.
 */
using System.Windows.Controls;

using TouchRecorder.ViewModels;

namespace TouchRecorder.Views
{
    /// <summary>
    /// SettingsView.xaml の相互作用ロジック
    /// </summary>
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            this.InitializeComponent();
            var viewModel = (SettingsViewModel)this.DataContext;
            InteractionDialog.Join(viewModel.MetroNotification);
            InteractionDialog.Join(viewModel.MetroConfirmation);
        }
    }
}
