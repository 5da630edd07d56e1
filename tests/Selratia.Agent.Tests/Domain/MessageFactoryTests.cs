/*
 * Checks that MessageFactory turns a JSON body and a MessageType into the matching message record,
 * and that it rejects a type it does not know. The records are compared by value with
 * Assert.Equal.
 */
using Selratia.Agent.Domain.Contracts.ClientCommunication;
using Selratia.Agent.Domain.Enums;

namespace Selratia.Agent.Tests.Domain;

public class MessageFactoryTests
{
    [Fact]
    public void Create_BuildsTheMessageOfEachType()
    {
        Assert.IsType<ExitMessage>(MessageFactory.Create("{}", MessageType.Exit));
        Assert.IsType<ActivateMessage>(MessageFactory.Create("{}", MessageType.Activate));
        // Enums arrive as numbers: Action 1 is Uninstall and PackageType 1 is Script.
        Assert.Equal(new CurrentDeploymentChangeMessage(DeploymentAction.Uninstall, PackageType.Script, "nano"),
            MessageFactory.Create("""{"Action":1,"PackageType":1,"PackageName":"nano"}""", MessageType.CurrentDeploymentChange));
        // Type 0 is Application and DetectionStatus 1 is NotInstalled.
        Assert.Equal(new PackageDetectionStatusChangeMessage(7, PackageType.Application, PackageDetectionStatus.NotInstalled),
            MessageFactory.Create("""{"Id":7,"Type":0,"DetectionStatus":1}""", MessageType.PackageDetectionStatusChange));
        // The begin and end are 22:00 and midnight at +03:00, two hours apart, so End is begin
        // plus two hours.
        var begin = new DateTimeOffset(2026, 12, 14, 22, 0, 0, TimeSpan.FromHours(3));
        Assert.Equal(new NextMaintenancePeriodChangeMessage(begin, begin.AddHours(2)),
            MessageFactory.Create("""{"Begin":"2026-12-14T22:00:00+03:00","End":"2026-12-15T00:00:00+03:00"}""", MessageType.NextMaintenancePeriodChange));
    }

    [Fact]
    public void Create_RefusesAnUndefinedType()
    {
        // Zero cast to MessageType names no type that Create handles, so the call throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => MessageFactory.Create("{}", 0));
    }
}
