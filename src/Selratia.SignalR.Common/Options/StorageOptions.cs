/*
 * Options class whose Section constant is "Storage"; its Port defaults to 21 when no other value
 * is set.
 */
namespace Selratia.SignalR.Common.Options;

public class StorageOptions
{
    public const string Section = "Storage";

    public string Hostname { get; set; }

    public ushort Port { get; set; } = 21;
}
