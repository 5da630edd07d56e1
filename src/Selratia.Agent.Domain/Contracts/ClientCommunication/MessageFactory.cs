/*
 * Turns a JSON payload and its MessageType into the matching Message record, using
 * System.Text.Json with default options.
 */
using Ardalis.GuardClauses;

using System.Text.Json;

namespace Selratia.Agent.Domain.Contracts.ClientCommunication
{
    public static class MessageFactory
    {
        public static Message Create(string jsonStr, MessageType type)
        {
            // Example: type 5 with a payload holding Begin and End yields a
            // NextMaintenancePeriodChangeMessage, while type 0 or any unnamed number throws
            // ArgumentOutOfRangeException.
            return type switch
            {
                MessageType.Exit => Deserialize<ExitMessage>(jsonStr),
                MessageType.Activate => Deserialize<ActivateMessage>(jsonStr),
                MessageType.CurrentDeploymentChange => Deserialize<CurrentDeploymentChangeMessage>(jsonStr),
                MessageType.PackageDetectionStatusChange => Deserialize<PackageDetectionStatusChangeMessage>(jsonStr),
                MessageType.NextMaintenancePeriodChange => Deserialize<NextMaintenancePeriodChangeMessage>(jsonStr),
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, "Недопустимый тип сообщения.")
            };
        }
        private static T Deserialize<T>(string jsonStr) where T : Message
        {
            // A null payload returns null instead of throwing, so the result may be null;
            // malformed JSON still throws JsonException.
            if (jsonStr == null)
                return default;

            // With default options, property names must match case-sensitively and enums are read
            // as numbers.
            return JsonSerializer.Deserialize<T>(jsonStr);
        }
    }
}
