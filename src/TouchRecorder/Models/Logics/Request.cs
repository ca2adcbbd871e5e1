/*
 * Carries the operation-specific parameter object that each DoProcess unboxes to its own Parameter
 * struct.
 */
using System;
using TouchRecorder.Models.Interface;

namespace TouchRecorder.Models.Logics
{
    [Serializable]
    public class Request : IRequest
    {
        public object Parameter { get; set; }
    }
}
