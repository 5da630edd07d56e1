namespace Selratia.Agent.Application.Common.Interfaces.AgentService;

/// <summary>
/// Статус развертывания агента. The numbers are the server's: a plain cast gives INPROGRESS,
/// SUCCESS, ERROR and REGISTRATION.
/// </summary>
public enum AgentDeploymentStatus
{
    /// <summary>
    /// Агент установлен, идет регистрация и конфигурация
    /// </summary>
    Deployed = 1,

    /// <summary>
    /// Агент зарегистрирован и сконфигурирован
    /// </summary>
    Accepted = 2,

    /// <summary>
    /// Ошибка развертывания
    /// </summary>
    Error = 3,

    /// <summary>
    /// Регистрация ожидает ручного подтверждения
    /// </summary>
    RequestCancelation = 4
}
