using MediatR;

namespace Selratia.SignalR.Contracts.Agent.Requests.Commands.Application;

/// <summary>
/// Сообщение signalr о необходимости запуска инвентаризации на удаленном компьютере.
/// </summary>
public record RunInventory(long ComputerId) : IRequest<bool>;
