namespace Selratia.Agent.Application.Common.Interfaces;

/// <summary>
/// Raised once a download knows its size, before the first byte is written.
/// </summary>
public class DownloadStartedEventArgs(string fileName, long totalBytesToReceive) : EventArgs
{
    public string FileName { get; } = fileName;
    public long TotalBytesToReceive { get; } = totalBytesToReceive;
}
