/*
 * Carries one error report: a token, when the error happened, its message, stack trace and inner
 * exception message.
 */
using System;

namespace IXBENO.Mobile.Service.Models
{
    public class ErrorReportRequest
    {
        public string Token { get; set; }
        public DateTime ErrorTime { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }
        public string InnerExceptionMessage { get; set; }
    }
}
