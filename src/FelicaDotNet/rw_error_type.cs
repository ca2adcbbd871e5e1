namespace FelicaDotNet
{
    /// <summary>
    /// リーダ/ライタのエラー種別（値はドライバが返すコードをそのまま保持する）
    /// </summary>
    public enum rw_error_type
    {
    }
}
