// DLLインポート宣言を実装するクラス
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace FelicaDotNet
{
    /// <summary>
    /// Removes the runtime's unmanaged-code permission check on every call into the native library
    /// declared below.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public class FelicaImport
    {
        // DLLファイル名
        private const string DLL_NAME = "felica.dll";

        // 呼び出し規約
        private const CallingConvention CALLING_CONVENTION = CallingConvention.Cdecl;


        // ドライバの初期化
        [DllImport(DLL_NAME, EntryPoint = "initialize_library", CallingConvention = CALLING_CONVENTION)]
        public static extern Byte initialize_library();

        // 最終エラーコードを取得
        [DllImport(DLL_NAME, EntryPoint = "get_last_error_type", CallingConvention = CALLING_CONVENTION)]
        public static extern Byte get_last_error_type(out felica_error_type errorType);

        // 最終エラーコードを取得
        [DllImport(DLL_NAME, EntryPoint = "get_last_error_types", CallingConvention = CALLING_CONVENTION)]
        public static extern Byte get_last_error_types(out felica_error_type felicaErrorType, out rw_error_type rwErrorType);

        // ドライバの破棄
        [DllImport(DLL_NAME, EntryPoint = "dispose_library", CallingConvention = CALLING_CONVENTION)]
        public static extern Byte dispose_library();

        // リーダ/ライタのオープン
        [DllImport(DLL_NAME, EntryPoint = "open_reader_writer_auto", CallingConvention = CALLING_CONVENTION)]
        public static extern Byte open_reader_writer_auto();

        // リーダ/ライタのクローズ
        [DllImport(DLL_NAME, EntryPoint = "close_reader_writer", CallingConvention = CALLING_CONVENTION)]
        public static extern Byte close_reader_writer();


        // ポーリング/カード情報の取得
        [DllImport(DLL_NAME, EntryPoint = "polling_and_get_card_information", CallingConvention = CALLING_CONVENTION)]
        public static extern Byte polling_and_get_card_information(
            ref structure_polling polling,
            out Byte      number_of_cards, 
            out structure_card_information cardInfo);


        // タイムアウト時間の設定
        [DllImport(DLL_NAME, EntryPoint = "set_time_out", CallingConvention = CALLING_CONVENTION)]
        public static extern Byte set_time_out(uint timeOut);
        
        /// <summary>
        /// Each call in this class returns a Byte status; values read back come through out
        /// parameters, whose contents are only meaningful as far as the native library fills them.
        /// </summary>
        [DllImport(DLL_NAME, EntryPoint = "get_time_out", CallingConvention = CALLING_CONVENTION)]
        public static extern Byte get_time_out(out uint timeOut);

        /// <summary>
        /// The lock timeout has its own setter and getter, separate from the general timeout set by
        /// set_time_out.
        /// </summary>
        [DllImport(DLL_NAME, EntryPoint = "set_lock_timeout", CallingConvention = CALLING_CONVENTION)]
        public static extern Byte set_lock_timeout(uint timeOut);

        /// <summary>
        /// Reads back the lock timeout into the out argument, in the same unit set_lock_timeout
        /// takes.
        /// </summary>
        [DllImport(DLL_NAME, EntryPoint = "get_lock_timeout", CallingConvention = CALLING_CONVENTION)]
        public static extern Byte get_lock_timeout(out uint timeOut);

        /// <summary>
        /// The polling timeout is a third, separate setting, paired with get_polling_timeout below,
        /// like the other setter and getter pairs.
        /// </summary>
        [DllImport(DLL_NAME, EntryPoint = "set_polling_timeout", CallingConvention = CALLING_CONVENTION)]
        public static extern Byte set_polling_timeout(uint timeOut);

        /// <summary>
        /// Reads back the polling timeout into the out argument; the value is a uint, so it cannot
        /// be negative.
        /// </summary>
        [DllImport(DLL_NAME, EntryPoint = "get_polling_timeout", CallingConvention = CALLING_CONVENTION)]
        public static extern Byte get_polling_timeout(out uint timeOut);


        // リーダ/ライタ情報の取得
        [DllImport(DLL_NAME, EntryPoint = "get_device_information", CallingConvention = CALLING_CONVENTION)]
        public static extern Byte get_device_information(out structure_device_information devInfo);


        // 著作権情報取得
        [DllImport(DLL_NAME, EntryPoint = "get_copyright_information", CallingConvention = CALLING_CONVENTION)]
        public static extern Byte get_copyright_information(IntPtr info);


        // バージョン情報取得
        [DllImport(DLL_NAME, EntryPoint = "get_version_information", CallingConvention = CALLING_CONVENTION)]
        public static extern Byte get_version_information(IntPtr info);

        /// <summary>
        /// Unlike get_version_information, which writes into caller-supplied memory through an
        /// IntPtr, this returns the version as a single uint through an out parameter.
        /// </summary>
        [DllImport(DLL_NAME, EntryPoint = "get_version_number", CallingConvention = CALLING_CONVENTION)]
        public static extern Byte get_version_number(out uint number);
    }
}
