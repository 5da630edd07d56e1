/*
 * Error details in which both the code and the message are nullable, so either may be absent.
 */
namespace Selratia.SignalR.Common.Models
{
    public record Error
    {
        public int? ErrorCode { get; set; }

        public string? Message { get; set; }
    }
}
