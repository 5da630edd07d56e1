/*
 * Message numbers that MessageFactory.Create maps to record types; numbering starts at 1.
 */
namespace Selratia.Agent.Domain.Contracts.ClientCommunication
{

    public enum MessageType
    {
        Exit = 1,

        Activate = 2,

        CurrentDeploymentChange = 3,
        PackageDetectionStatusChange = 4,
        NextMaintenancePeriodChange = 5
    }

    public abstract record Message
    {
    }
}
