/*
 * Describes the work returned for an OS deployment: command and package actions sharing a base
 * with an order and exit-code policy, plus credentials hosts.
 */
namespace Selratia.Agent.Application.Common.Interfaces.OsDeploymentService;

public record GetActionsResult
{
    /// <summary>
    /// Defaults to an empty array, so enumeration is safe when init leaves it unset.
    /// </summary>
    public IEnumerable<GetActionsResult.Action> Actions { get; init; } = Array.Empty<GetActionsResult.Action>();

    public IEnumerable<GetActionsResult.CredentialsHost> CredentialsHosts { get; init; } = Array.Empty<GetActionsResult.CredentialsHost>();

    /// <summary>
    /// Allows var (actions, hosts) = result; to unpack both collections.
    /// </summary>
    public void Deconstruct(
        out IEnumerable<GetActionsResult.Action> actions,
        out IEnumerable<GetActionsResult.CredentialsHost> credentialsHosts)
    {
        actions = Actions;
        credentialsHosts = CredentialsHosts;
    }

    /// <summary>
    /// Order is decimal, so values like 1.5 fit between 1 and 2.
    /// </summary>
    public abstract record Action(bool ContinueOnNonZeroExitCode, decimal Order);

    public record Command(
        bool ContinueOnNonZeroExitCode,
        decimal Order,
        string Name,
        string TargetFilePath,
        string? Arguments,
        int? CredentialsId
        ) : Action(ContinueOnNonZeroExitCode, Order);

    public record Package(
        bool ContinueOnNonZeroExitCode,
        decimal Order,
        int AppPackageId)
        : Action(ContinueOnNonZeroExitCode, Order);

    public record CredentialsHost(
        int Id,
        string AuthUri,
        string Key,
        string CredUri);
}
