/*
 * Loads the user screen and joins its view model's notification and confirmation requests to
 * message boxes. The XAML must set a UserViewModel as DataContext during InitializeComponent, or
 * the cast fails.
 */
using System.Windows.Controls;

using TouchRecorder.ViewModels;

namespace TouchRecorder.Views
{
    /// <summary>
    /// UserView.xaml の相互作用ロジック
    /// </summary>
    public partial class UserView : UserControl
    {
        public UserView()
        {
            this.InitializeComponent();
            var viewModel = (UserViewModel)this.DataContext;
            InteractionDialog.Join(viewModel.MetroNotification);
            InteractionDialog.Join(viewModel.MetroConfirmation);
        }
    }
}
