/*
 * Connects the card screen to its view model. InitializeComponent must leave a CardViewModel in
 * DataContext; its notification and confirmation requests are then joined to message boxes, and
 * grid cell changes are forwarded to DataGridCurrentCellChanged.
 */
using System;
using System.Windows.Controls;

using TouchRecorder.ViewModels;

namespace TouchRecorder.Views
{
    /// <summary>
    /// CardView.xaml の相互作用ロジック
    /// </summary>
    public partial class CardView : UserControl
    {
        public CardView()
        {
            this.InitializeComponent();
            var viewModel = (CardViewModel)this.DataContext;
            InteractionDialog.Join(viewModel.MetroNotification);
            InteractionDialog.Join(viewModel.MetroConfirmation);
        }

        /// <summary>
        /// データグリッドのセル選択変更をビューモデルのコマンドへ渡します
        /// </summary>
        private void DataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            // DataGrid は行を選択する前に CurrentCellChanged を発生させるため、クリックの処理が終わってからコマンドを実行します
            this.Dispatcher.BeginInvoke(new Action(() => ((CardViewModel)this.DataContext).DataGridCurrentCellChanged.Execute()));
        }
    }
}
