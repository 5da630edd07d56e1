/*
 * Catalog package: the constructor sets Type to WindowsCatalog and DisplayName returns Name.
 */
using Selratia.Agent.Domain.Enums;

namespace Selratia.Agent.Domain.Entities
{
    public class WindowsCatalogPackage : Package
    {
        public WindowsCatalogPackage()
        {
            Type = PackageType.WindowsCatalog;
        }

        public override string DisplayName => Name;
    }
}
