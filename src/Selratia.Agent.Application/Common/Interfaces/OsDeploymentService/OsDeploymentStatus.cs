namespace Selratia.Agent.Application.Common.Interfaces.OsDeploymentService;

/// <summary>
/// Статус развертывания ОС
/// </summary>
public enum OsDeploymentStatus
{
    InProgress = 1,

    Completed = 2,

    Failed = 3
}
