/*
 * Init-only record that pairs an image id and a DpId with an exit code and optional output and
 * error text.
 */
namespace Selratia.SignalR.Common.Models;

public record ImageMountResult
{
    public int ImageId { get; init; }
    public int DpId { get; init; }
    public int ExitCode { get; init; }
    public string? StdOut { get; init; }
    public string? StdErr { get; init; }
}
