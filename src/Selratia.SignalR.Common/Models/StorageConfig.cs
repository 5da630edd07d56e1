/*
 * Record that pairs a host name with a port held as a ushort, which limits it to 0–65535.
 */
namespace Selratia.SignalR.Common.Models;

public record StorageConfig
{
    public string Hostname { get; set; }

    public ushort Port { get; set; }
}
