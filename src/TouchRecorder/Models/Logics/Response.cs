/*
 * Outcome of a DoProcess call. IsSucceed stays false unless the operation sets it, so any early
 * return reads as a failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TouchRecorder.Models.Interface;

namespace TouchRecorder.Models.Logics
{
    [Serializable]
    public class Response : IResponse
    {
        public bool IsSucceed { get; set; }
        public object Result { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Errors and Warnings start as empty lists, so operations can call Add without checking
        /// for null.
        /// </summary>
        public IList Errors { get; set; } = new List<Error>();
        public IList Warnings { get; set; } = new List<Warning>();
    }
}
