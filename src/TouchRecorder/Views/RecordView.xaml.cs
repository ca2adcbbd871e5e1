/*
 * Code-behind for the record view. It sets the two date search fields to the current culture's
 * language, joins the interaction dialog to the view model's notification, and lets the user pick
 * an .xlsx export path that it writes to ExportFilePath.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using Microsoft.Win32;

using TouchRecorder.ViewModels;

namespace TouchRecorder.Views
{
    /// <summary>
    /// RecordView.xaml の相互作用ロジック
    /// </summary>
    public partial class RecordView : UserControl
    {
        public RecordView()
        {
            this.InitializeComponent();
            // タッチ記録の検索条件：日付
            SearchConditionsTextDueDateFrom.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
            SearchConditionsTextDueDateTo.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
            // DataContext must already be a RecordViewModel once InitializeComponent returns, or
            // this line throws.
            InteractionDialog.Join(((RecordViewModel)this.DataContext).MetroNotification);
        }

        /// <summary>
        /// エクスポートボタン押下時：
        /// エクスポート先のファイル名とパスを保存するためのダイアログを表示します
        /// </summary>
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            var sfd = new SaveFileDialog();
            sfd.Filter = @"xlsxファイル|*.xlsx";
            // The yyyyMMddHHmmss stamp is 14 digits, so default names differ for exports made in
            // different seconds.
            sfd.FileName = $@"タッチレコーダー_タッチ記録_{DateTime.Now.ToString("yyyyMMddHHmmss")}";

            if (sfd.ShowDialog() == true)
            {
                this.ExportFilePath.Text = sfd.FileName;
            }
            else
            {
                // ShowDialog returns false or null on cancel, which clears any earlier path
                // instead of keeping it.
                this.ExportFilePath.Text = string.Empty;
            }
        }
    }
}
