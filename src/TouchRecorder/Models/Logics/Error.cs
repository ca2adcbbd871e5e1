/*
 * Enumerates the failures that the record, settings and user screens can raise while exporting,
 * backing up, restoring or importing files.
 */
namespace TouchRecorder.Models.Logics
{
    /// <summary>
    /// Member values are implicit and count up from zero in declaration order, so inserting a
    /// member before others changes their numbers.
    /// </summary>
    public enum Error
    {
        /// <summary>
        /// DUMMY takes value 0, which is default(Error), so an unassigned Error reads as DUMMY
        /// rather than as any real failure.
        /// </summary>
        DUMMY,

        /// <summary>履歴画面のファイルオープン失敗。</summary>
        RECORD_VIEW_EXPORT_FILE_OPEN_FAILED,

        /// <summary>設定画面のバックアップファイルオープン失敗。</summary>
        SETTINGS_VIEW_BACKUP_FILE_OPEN_FAILED,

        /// <summary>設定画面の復元に指定されたファイルが指定拡張子ではない。</summary>
        SETTINGS_VIEW_RESTORE_FILE_EXTENSION_NOT_SUPPORTED,

        /// <summary>設定画面の復元に指定されたファイルが開けない。</summary>
        SETTINGS_VIEW_RESTORE_FILE_OPEN_FAILED,

        /// <summary>設定画面の復元に指定されたファイルの読み取りシート名が不正。</summary>
        SETTINGS_VIEW_RESTORE_SHEET_NAME_INVALID,

        /// <summary>設定画面の復元に指定されたファイルの読み取りシートのヘッダーが不正。</summary>
        SETTINGS_VIEW_RESTORE_HEADER_COLUMN_NAME_INVALID,

        /// <summary>ユーザー画面のファイルオープン失敗。</summary>
        USER_VIEW_EXPORT_FILE_OPEN_FAILED,

        /// <summary>ユーザー画面の登録ユーザー読み込みに指定されたファイルが指定拡張子ではない。</summary>
        USER_VIEW_IMPORT_FILE_EXTENSION_NOT_SUPPORTED,

        /// <summary>ユーザー画面の登録ユーザー読み込みに指定されたファイルが開けない。</summary>
        USER_VIEW_IMPORT_FILE_OPEN_FAILED,

        /// <summary>ユーザー画面の登録ユーザー読み込みに指定されたファイルの読み取りシート名が不正。</summary>
        USER_VIEW_IMPORT_SHEET_NAME_INVALID,

        /// <summary>ユーザー画面の登録ユーザー読み込みに指定されたファイルの読み取りシートのヘッダーが不正。</summary>
        USER_VIEW_IMPORT_HEADER_COLUMN_NAME_INVALID,

        /// <summary>設定画面の復元に登録ユーザー最大回数を超えている。</summary>
        SETTINGS_VIEW_RESTORE_USER_REGISTRATION_MAX_COUNT_OVER,
    }
}
