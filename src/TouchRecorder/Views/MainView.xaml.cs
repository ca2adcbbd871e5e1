/*
 * Only loads the main screen's XAML; unlike the other views, it joins no requests to dialogs.
 */
using System.Windows.Controls;

namespace TouchRecorder.Views
{
    /// <summary>
    /// MainView.xaml の相互作用ロジック
    /// </summary>
    public partial class MainView : UserControl
    {
        public MainView()
        {
            this.InitializeComponent();
        }
    }
}
