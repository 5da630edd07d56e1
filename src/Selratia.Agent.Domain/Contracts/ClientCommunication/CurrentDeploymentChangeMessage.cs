using Selratia.Agent.Domain.Enums;

namespace Selratia.Agent.Domain.Contracts.ClientCommunication
{
    /// <summary>
    /// Сообщение о текущей задаче
    /// </summary>
    /// <param name="Action"> Действие </param>
    /// <param name="PackageType"> Тип пакета </param>
    /// <param name="PackageName"> Имя установочного пакета </param>
    public record CurrentDeploymentChangeMessage(DeploymentAction Action, PackageType PackageType, string PackageName) : Message
    {
    }
}
