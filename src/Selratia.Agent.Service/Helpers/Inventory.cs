using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Selratia.Agent.Service.Helpers;

/// <summary>
/// This computer's name, FQDN and MAC address, as the server registers it.
/// </summary>
public static class Inventory
{
    public static string GetName() => Environment.MachineName;

    public static string GetFQDN()
    {
        var hostName = Dns.GetHostName();
        try
        {
            return Dns.GetHostEntry(hostName).HostName;
        }
        catch (SocketException)
        {
            return hostName;
        }
    }

    /// <summary>
    /// The first working network card's address as AA:BB:CC:DD:EE:FF; empty when there is none.
    /// </summary>
    public static string GetMacAddress()
    {
        var address = NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .Select(n => n.GetPhysicalAddress().GetAddressBytes())
            .FirstOrDefault(a => a.Length == 6 && a.Any(b => b != 0));
        return address is null ? string.Empty : string.Join(":", address.Select(b => b.ToString("X2")));
    }
}
