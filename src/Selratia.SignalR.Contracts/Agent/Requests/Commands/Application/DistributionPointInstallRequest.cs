using Selratia.SignalR.Common.Models;
using MediatR;

namespace Selratia.SignalR.Contracts.Agent.Requests.Commands.Application;

/// <summary>Запрос на установку точки раздачи.</summary>
public record DistributionPointInstallRequest : IRequest<CommandResult>
{    
    /// <summary> Идентификатор агента, для быстрой выборки. </summary>
    public string ConnectionId { get; init; }
        
    /// <summary>Идентификатор точки раздачи.</summary>
    public int DistributionPointId { get; init; }
        
    /// <summary>Порт прослушивания.</summary>
    public ushort Port { get; init; }
        
    /// <summary>Секретное слово.</summary>
    public string Secret { get; init; }
        
    /// <summary>Адрес API сервера 3 версии.</summary>
    public string ApiAddress { get; init; }
        
    /// <summary>Адрес архива для обновления точки раздачи.</summary>
    public string ArchiveAddress { get; init; }
}
