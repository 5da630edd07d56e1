/*
 * Script package: the constructor sets Type to Script and DisplayName returns Name.
 */
using Selratia.Agent.Domain.Enums;

namespace Selratia.Agent.Domain.Entities
{
    public class ScriptPackage : Package
    {
        public ScriptPackage()
        {
            Type = PackageType.Script;
        }

        public override string DisplayName => Name;
    }
}
