/*
 * Holds the maximum package name length, 512, as a compile-time constant.
 */
namespace Selratia.Agent.Domain.Entities
{
    public static class PackageConstraints
    {
        public const int MaxLengthName = 512;
    }
}
