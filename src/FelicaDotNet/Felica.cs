/*
 * Wraps the native FeliCa reader library for managed callers. The constructor initializes the
 * library, Open opens a reader/writer, and PollingAndGetCardInformation polls for a card and
 * returns its IDm and PMm as hex strings. Dispose closes the reader and releases the library. The
 * expected order of calls is construct, then Open, then poll any number of times, then Dispose.
 * The native calls report success with a non-zero return value.
 */
using System;
using System.Runtime.InteropServices;

namespace FelicaDotNet
{
    /// <summary>
    /// FelicaImport を通してカードリーダーを操作するクラス
    /// </summary>
    public class Felica : IDisposable
    {
        // ワイルドカードのシステムコード FFFF
        private static readonly byte[] WILDCARD_SYSTEM_CODE = { 0xFF, 0xFF };

        // IDm と PMm の長さ（バイト）
        private const int ID_LENGTH = 8;

        /// <summary>
        /// ライブラリを初期化する（felica.dll が無い時は DllNotFoundException）
        /// </summary>
        public Felica()
        {
            // A zero return means the native library did not initialize, so no usable instance is
            // handed out.
            if (FelicaImport.initialize_library() == 0)
            {
                throw new InvalidOperationException("initialize_library failed");
            }
        }

        /// <summary>
        /// リーダ/ライタをオープンする
        /// </summary>
        public bool Open()
        {
            return FelicaImport.open_reader_writer_auto() != 0;
        }

        /// <summary>
        /// ポーリングのタイムアウト時間
        /// </summary>
        public uint PollingTimeOut
        {
            get
            {
                uint timeOut;
                FelicaImport.get_polling_timeout(out timeOut);
                return timeOut;
            }
            set { FelicaImport.set_polling_timeout(value); }
        }

        /// <summary>
        /// ポーリングしてカード情報を取得する（カードが応答しない時は null）
        /// </summary>
        public FelicaCardInfo PollingAndGetCardInformation()
        {
            // The native structures hold pointers rather than arrays, so the system code and the
            // IDm and PMm outputs live in unmanaged buffers. The finally block frees all three
            // buffers, including on the early null return and on an exception.
            IntPtr systemCode = Marshal.AllocHGlobal(WILDCARD_SYSTEM_CODE.Length);
            IntPtr idm = Marshal.AllocHGlobal(ID_LENGTH);
            IntPtr pmm = Marshal.AllocHGlobal(ID_LENGTH);
            try
            {
                Marshal.Copy(WILDCARD_SYSTEM_CODE, 0, systemCode, WILDCARD_SYSTEM_CODE.Length);
                var polling = new structure_polling { system_code = systemCode, time_slot = 0 };
                var cardInfo = new structure_card_information { card_idm = idm, card_pmm = pmm };
                byte numberOfCards;
                // Both a failed native call and a poll that found zero cards give null, so callers
                // cannot tell the two cases apart.
                if (FelicaImport.polling_and_get_card_information(ref polling, out numberOfCards, out cardInfo) == 0 || numberOfCards == 0)
                {
                    return null;
                }
                // The IDm and PMm are read back from the buffers passed in through cardInfo.
                return new FelicaCardInfo { IDm = ToHex(idm), PMm = ToHex(pmm) };
            }
            finally
            {
                Marshal.FreeHGlobal(systemCode);
                Marshal.FreeHGlobal(idm);
                Marshal.FreeHGlobal(pmm);
            }
        }

        /// <summary>
        /// リーダ/ライタをクローズしてライブラリを破棄する
        /// </summary>
        public void Dispose()
        {
            FelicaImport.close_reader_writer();
            FelicaImport.dispose_library();
        }

        private static string ToHex(IntPtr _buffer)
        {
            var bytes = new byte[ID_LENGTH];
            Marshal.Copy(_buffer, bytes, 0, ID_LENGTH);
            // BitConverter joins the bytes with dashes, which are then removed. For example, bytes
            // 01 02 03 04 0A 0B 0C 0D give "01-02-03-04-0A-0B-0C-0D" and then "010203040A0B0C0D":
            // always 16 upper-case hex characters.
            return BitConverter.ToString(bytes).Replace("-", "");
        }
    }
}
