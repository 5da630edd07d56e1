namespace Selratia.Agent.Application.Common.Interfaces;

/// <summary>
/// Credentials taken from the vault for an OS-deployment command.
/// </summary>
public class Credentials : ICredentials
{
    public string Domain { get; init; }
    public string UserName { get; init; }
    public string Password { get; init; }
}
