using MediatR;

namespace Selratia.SignalR.Contracts.Agent.Requests.Commands.Application;

/// <summary>Сообщение signalr о необходимости запуска команды по ее идентификатору.</summary>
public record RunCommand(int CommandId) : IRequest<bool>;
