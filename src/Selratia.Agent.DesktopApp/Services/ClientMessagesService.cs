using Avalonia.Threading;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using ReactiveUI;
using Selratia.Agent.Domain.Contracts.ClientCommunication;

namespace Selratia.Agent.DesktopApp.Services;

/// <summary>
/// Listens to the agent's messages and puts each on the MessageBus on the UI thread, under its
/// type's name. While the agent cannot be reached it tries again every few seconds.
/// </summary>
public class ClientMessagesService
{
    private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(5);

    public async Task Listen(CancellationToken cancellationToken)
    {
        var client = new Service.AgentService.AgentServiceClient(NamedPipeChannelFactory.Create());
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                using var call = client.GetMessages(new Empty(), cancellationToken: cancellationToken);
                while (await call.ResponseStream.MoveNext(cancellationToken))
                {
                    var clientMessage = call.ResponseStream.Current;
                    var type = (MessageType)clientMessage.Type;
                    var message = MessageFactory.Create(clientMessage.Json, type);
                    Dispatcher.UIThread.Post(() => MessageBus.Current.SendMessage(message, type.ToString()));
                }
            }
            catch (RpcException)
            {
            }
            await Task.Delay(RetryDelay, cancellationToken);
        }
    }
}
