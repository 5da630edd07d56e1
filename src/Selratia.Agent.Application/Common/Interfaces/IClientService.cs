/*
 * Declares a single operation that sends package detection status change messages to a client.
 */
using Selratia.Agent.Domain.Contracts.ClientCommunication;

namespace Selratia.Agent.Application.Common.Interfaces
{
	public interface IClientService
	{
		void SendPackageDetectionStatusChangeMessage(PackageDetectionStatusChangeMessage message);
	}
}
