/*
 * Update package: the constructor sets Type to WindowsUpdate and DisplayName returns Name.
 */
using Selratia.Agent.Domain.Enums;

namespace Selratia.Agent.Domain.Entities
{
    public class WindowsUpdatePackage : Package
    {
        public WindowsUpdatePackage()
        {
            Type = PackageType.WindowsUpdate;
        }

        public override string DisplayName => Name;
    }
}
