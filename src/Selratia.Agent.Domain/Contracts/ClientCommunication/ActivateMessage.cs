/*
 * Empty message that MessageFactory creates for MessageType.Activate.
 */
namespace Selratia.Agent.Domain.Contracts.ClientCommunication
{
    public record ActivateMessage : Message
    {
    }
}
