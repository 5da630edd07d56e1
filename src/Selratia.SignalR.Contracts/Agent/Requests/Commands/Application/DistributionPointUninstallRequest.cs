using Selratia.SignalR.Common.Models;
using MediatR;

namespace Selratia.SignalR.Contracts.Agent.Requests.Commands.Application;

/// <summary>Запрос на удаление точки раздачи.</summary>
/// <param name="ConnectionId">Идентификатор агента.</param>
public record DistributionPointUninstallRequest(string ConnectionId) : IRequest<CommandResult>;
