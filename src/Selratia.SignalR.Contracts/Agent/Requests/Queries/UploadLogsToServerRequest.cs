using System.Threading.Channels;
using MediatR;

namespace Selratia.SignalR.Contracts.Agent.Requests.Queries;

/// <summary>Запрос на получение файлов логов с агента.</summary>
/// <param name="Stream">Поток чтения.</param>
public record UploadLogsToServerRequest(
    ChannelReader<byte[]> Stream,
    int LogId) : IRequest;
