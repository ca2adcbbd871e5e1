/*
 * Holds a card's IDm and PMm strings, both starting empty, and ToString joins them as labelled
 * lines, each ending in CRLF.
 */
namespace FelicaDotNet
{
    /// <summary>
    /// カードの情報クラス
    /// </summary>
    public class FelicaCardInfo
    {
        private string _IDm = "";
        public string IDm
        {
            get { return _IDm;}
            set { _IDm = value; }
        }
        
        private string _PMm = "";
        public string PMm
        {
            get { return _PMm; }
            set { _PMm = value; }
        }

        /// <summary>
        /// Both lines always appear, so an unset value prints as just its label.
        /// </summary>
        public override string ToString()
        {
            return "IDm:" + IDm + "\r\n" +
                   "PMm:" + PMm + "\r\n";
        }
    }
}
