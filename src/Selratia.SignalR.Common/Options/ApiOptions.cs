/*
 * Options class whose Section constant is "Api", holding a single Address string.
 */
namespace Selratia.SignalR.Common.Options;

public class ApiOptions
{
    public const string Section = "Api";

    public string Address { get; set; }
}
