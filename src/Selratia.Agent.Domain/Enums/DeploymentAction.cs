/*
 * Install or uninstall; Install is 0, the enum's default value.
 */
namespace Selratia.Agent.Domain.Enums
{
    public enum DeploymentAction
    {
        Install,

        Uninstall
    }
}
