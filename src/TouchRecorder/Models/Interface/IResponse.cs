using System.Collections;

namespace TouchRecorder.Models.Interface
{
    /// <summary>
    /// Result is untyped, so each receiver must cast it to the type it expects.
    /// </summary>
    public interface IResponse
    {
        bool IsSucceed { get; set; }
        object Result { get; set; }
        string Message { get; set; }
        IList Errors { get; set; }
        IList Warnings { get; set; }
    }
}
