/*
 * Shows view model requests as message boxes. A view calls Join once per request after its
 * DataContext exists, and from then on each Raise opens a modal box.
 */
using System;
using System.Windows;

using Prism.Interactivity.InteractionRequest;

namespace TouchRecorder.Views
{
    /// <summary>
    /// ビューモデルの InteractionRequest が通知した内容をメッセージボックスで表示します
    /// </summary>
    public static class InteractionDialog
    {
        public static void Join(IInteractionRequest _request)
        {
            // Each call adds another handler, so joining the same request twice shows two boxes
            // for each Raise.
            _request.Raised += Show;
        }

        /// <summary>
        /// 通知はOKのみ、確認はOK/キャンセルで表示し、OKならConfirmedを立てます。
        /// ビューモデルはRaiseの直後にConfirmedを読むため、モーダルで表示します。
        /// </summary>
        private static void Show(object _sender, InteractionRequestedEventArgs _args)
        {
            var context = _args.Context;
            // Null content becomes an empty string.
            var content = Convert.ToString(context.Content);
            if (context is IConfirmation confirmation)
            {
                confirmation.Confirmed = MessageBox.Show(content, context.Title, MessageBoxButton.OKCancel) == MessageBoxResult.OK;
            }
            else
            {
                MessageBox.Show(content, context.Title);
            }
            // The callback runs only after the box has closed, for both notifications and
            // confirmations.
            _args.Callback();
        }
    }
}
