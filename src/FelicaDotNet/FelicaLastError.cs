/*
 * Holds the two error codes fetched from the native library, one for FeliCa and one for the
 * reader/writer; only code in the same assembly can set them.
 */
namespace FelicaDotNet
{
    /// <summary>
    /// 最終エラー情報クラス
    /// </summary>
    public class FelicaLastError
    {
        /// <summary>
        /// Written only through the internal setter, so outside callers see a read-only result.
        /// </summary>
        private felica_error_type _felicaError;
        private rw_error_type     _rwError;

        public felica_error_type FelicaError
        {
            get { return _felicaError;}
            internal set { _felicaError = value; }
        }
        public rw_error_type RWError
        {
            get { return _rwError; }
            internal set { _rwError = value; }
        }
    }
}
