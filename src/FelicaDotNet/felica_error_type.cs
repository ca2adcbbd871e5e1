namespace FelicaDotNet
{
    /// <summary>
    /// ライブラリのエラー種別（値はドライバが返すコードをそのまま保持する）
    /// </summary>
    public enum felica_error_type
    {
    }
}
