/*
 * Names the three detection kinds, spelled like the JsonDiscriminator strings.
 */
namespace Selratia.Agent.Domain.Entities.Packages
{
    public enum DetectionMethodType
    {
        FileSystem,

        Registry, 

        Salt
    }
}
