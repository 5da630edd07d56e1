using MediatR;

namespace Selratia.SignalR.Contracts.Agent.Requests.Queries;

/// <summary>Запрос скрипта для установки или удаления точки раздачи.</summary>
/// <param name="Install">Установка, если true, удаление если false.</param>
public record GetDistributionPointScriptRequest(
    bool Install) : IRequest<byte[]>;
