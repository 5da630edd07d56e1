/*
 * Options class whose Section constant is "DistributionPoint", holding one InstallArchiveUri
 * string.
 */
namespace Selratia.SignalR.Common.Options;

public class DistributionPointOptions
{
    public const string Section = "DistributionPoint";

    public string InstallArchiveUri { get; set; }
}
