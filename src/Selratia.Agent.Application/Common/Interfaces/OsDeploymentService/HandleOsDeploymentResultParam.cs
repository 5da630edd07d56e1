/*
 * Reports the outcome of one OS deployment run, with optional status text.
 */
namespace Selratia.Agent.Application.Common.Interfaces.OsDeploymentService;

public record HandleOsDeploymentResultParam(
    int OsDeploymentId,
    DateTimeOffset InvokedOn,
    OsDeploymentStatus Status,
    string? StatusDesc
);
