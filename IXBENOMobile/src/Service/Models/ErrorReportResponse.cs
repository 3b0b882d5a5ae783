/*
 * Reply to an error report, holding only whether the report was received.
 */
namespace IXBENO.Mobile.Service.Models
{
    public class ErrorReportResponse
    {
        public bool ErrorReceived { get; set; }
    }
}
