/*
 * Defines a request with one untyped, settable Parameter that callers must cast themselves.
 */
namespace TouchRecorder.Models.Interface
{
    public interface IRequest
    {
        object Parameter { get; set; }
    }
}
