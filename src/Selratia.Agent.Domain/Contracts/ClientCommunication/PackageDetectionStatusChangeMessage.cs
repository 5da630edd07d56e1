/*
 * Reports a package id, its type and a detection status that may be null.
 */
using Selratia.Agent.Domain.Enums;

namespace Selratia.Agent.Domain.Contracts.ClientCommunication
{
    public record PackageDetectionStatusChangeMessage(int Id, PackageType Type, PackageDetectionStatus? DetectionStatus) : Message
    {
    }
}
