/*
 * Package kinds; Application is 0, so an unset Type reads as Application.
 */
namespace Selratia.Agent.Domain.Enums
{
    public enum PackageType
    {
        Application,

        Script,

        WindowsCatalog,

        WindowsUpdate
    }
}
