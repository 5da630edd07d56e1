using MediatR;

namespace Selratia.SignalR.Contracts.Agent.Requests.Commands.Application;

/// <summary>Сообщение signalr на получение логов.</summary>
public record GetLog(int LogId) : IRequest<bool>;
