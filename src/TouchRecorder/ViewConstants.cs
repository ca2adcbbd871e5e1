namespace TouchRecorder
{
    class ViewConstants
    {
        public const string WINDOW_TITLE = "タッチ・レコーダー（フリーソフト版）";

        /// <summary>
        /// ユーザー登録の件数上限値
        /// </summary>
        public const int USER_REGISTRATION_MAX_COUNT = 40;

        /// <summary>
        /// タッチ記録の件数上限値
        /// </summary>
        public const int TOUCH_RECORD_MAX_COUNT = 200000;

        /// <summary>
        /// 初期登録する入場ボタンの名前
        /// </summary>
        public const string DEFAULT_BUTTON_NAME_ENTER = "入場";
        
        /// <summary>
        /// 初期登録する退場ボタンの名前
        /// </summary>
        public const string DEFAULT_BUTTON_NAME_LEAVE = "退場";
    }
}
