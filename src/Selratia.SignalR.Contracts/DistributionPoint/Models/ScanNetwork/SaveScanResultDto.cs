/*
 * Mutable DTO for one scanned host: its scan time, FQDN, IP and MAC addresses, MAC vendor, SNMP
 * text and port numbers.
 */
namespace Selratia.SignalR.Contracts.DistributionPoint.Models.ScanNetwork;

public class SaveScanResultDto
{
    public DateTime ScanDate { get; set; }
    public string Fqdn { get; set; }
    public string IpAddress { get; set; }
    public string MacAddress { get; set; }
    public string MacVendor { get; set; }
    /// <summary>
    /// Not initialized here, so it stays null until it is assigned.
    /// </summary>
    public ICollection<int> Ports { get; set; }
    public string Snmp { get; set; }
}
