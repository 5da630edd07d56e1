/*
 * Empty message that MessageFactory creates for MessageType.Exit.
 */
namespace Selratia.Agent.Domain.Contracts.ClientCommunication
{
    public record ExitMessage : Message
    {
    }
}
