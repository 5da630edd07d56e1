/*
 * Message carrying the Begin and End of the next maintenance period, each with an offset.
 */
namespace Selratia.Agent.Domain.Contracts.ClientCommunication
{
    public record NextMaintenancePeriodChangeMessage(DateTimeOffset Begin, DateTimeOffset End) : Message()
    {
    }
}
