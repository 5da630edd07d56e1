using MediatR;

namespace Selratia.SignalR.Contracts.Agent.Requests.Queries;

/// <summary>Запрос скрипта для установки монтирования на точке раздачи.</summary>
public record GetDistributionPointMountScriptRequest() : IRequest<byte[]>;
