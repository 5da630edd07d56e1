/*
 * Mutable DTO that describes a network scan: the distribution point id, connection id, ports, DNS
 * servers and IP ranges.
 */
namespace Selratia.SignalR.Contracts.DistributionPoint.Models.ScanNetwork;

public class ScanNetworkConfigDto
{
    public int DistributionPointId { get; set; }
    public string ConnectionId { get; set; }
    public int[] Ports { get; set; }
    public string[] DnsServers { get; set; }
    public ICollection<IpRange> Ranges { get; set; }
}

/// <summary>
/// One range, kept as start, end and subnet strings, with no parsing here.
/// </summary>
public class IpRange
{
    public string StartIp { get; set; }
    public string EndIp { get; set; }
    public string Subnet { get; set; }
}
