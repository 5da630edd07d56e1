/*
 * Checks that DetectionMethodFactory picks the detection class from the JSON discriminator and
 * fills its fields. Property names match regardless of case, as detectionMethod, DetectionMethod
 * and FILE show.
 */
using Selratia.Agent.Domain.Entities.Packages;

namespace Selratia.Agent.Tests.Domain;

public class DetectionMethodFactoryTests
{
    [Fact]
    public void Create_ReadsEachKindByItsDiscriminator()
    {
        var registry = Assert.IsType<DetectionMethodRegistry>(
            DetectionMethodFactory.Create("""{"detectionMethod":"Registry","key":"K","value":"V"}"""));
        Assert.Equal(("K", "V"), (registry.Key, registry.ValueName));

        // The "Salt" kind yields the repository class, with saltName becoming Name and saltVersion
        // becoming Version.
        var repository = Assert.IsType<DetectionMethodRepository>(
            DetectionMethodFactory.Create("""{"DetectionMethod":"Salt","saltName":"nano","saltVersion":"7.2"}"""));
        Assert.Equal(("nano", "7.2"), (repository.Name, repository.Version));

        var fileSystem = Assert.IsType<DetectionMethodFileSystem>(
            DetectionMethodFactory.Create("""{"detectionMethod":"FileSystem","directory":"/opt/app","FILE":"run"}"""));
        Assert.Equal(("/opt/app", "run"), (fileSystem.Directory, fileSystem.File));
    }
}
