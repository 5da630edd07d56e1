/*
 * Checks that setting DetectionMethod queues a PackageDetectionMethodChangedEvent only when the
 * text differs from the current one.
 */
using Selratia.Agent.Domain.Entities;
using Selratia.Agent.Domain.Events;

namespace Selratia.Agent.Tests.Domain;

public class PackageTests
{
    [Fact]
    public void DetectionMethod_QueuesAnEventOnlyWhenTheTextChanges()
    {
        var package = new AppPackage { DetectionMethod = "{\"a\":1}" };
        package.DetectionMethod = "{\"a\":1}";
        package.DetectionMethod = "{\"a\":2}";
        package.DetectionMethod = "{\"a\":2}";

        // Four sets give two events: one from unset to a:1 and one from a:1 to a:2. The repeated
        // values add none.
        Assert.Equal(2, package.DomainEvents.Count);
        Assert.All(package.DomainEvents, e => Assert.Same(package, Assert.IsType<PackageDetectionMethodChangedEvent>(e).Item));
    }
}
