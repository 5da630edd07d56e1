/*
 * Holds install and uninstall commands for Windows installers and Linux repository packages, each
 * read from JSON by its own static Create. The abstract bases carry no members; JsonPropertyName
 * attributes set the JSON names, and default options make them case-sensitive, so argsToInstall
 * binds but ArgsToInstall does not.
 */
using Ardalis.GuardClauses;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Selratia.Agent.Domain.Entities.Packages
{
    public abstract class InstallCommand
    {

    }

    public class WindowsInstallCommand : InstallCommand
    {
        [JsonPropertyName("pathToInstaller")]
        public string InstallerPath { get; set; }

        [JsonPropertyName("argsToInstall")]
        public string Arguments { get; set; }

        public static WindowsInstallCommand Create(string jsonStr)
        {
            // Example: {"pathToInstaller":"setup.exe","argsToInstall":"/quiet"} gives
            // InstallerPath setup.exe and Arguments /quiet; null input throws
            // ArgumentNullException, and the JSON literal null returns null.
            return JsonSerializer.Deserialize<WindowsInstallCommand>(jsonStr);
        }


    }

    public class LinuxInstallCommand : InstallCommand
    {
        [JsonPropertyName("packageNameInRepo")]
        public string RepoPackageName { get; set; }

        [JsonPropertyName("packageVersionInRepo")]
        public string RepoPackageVersion { get; set; }

        public static LinuxInstallCommand Create(string jsonStr)
        {
            return JsonSerializer.Deserialize<LinuxInstallCommand>(jsonStr);
        }
    }

    public abstract class UninstallCommand
    {

    }

    public class WindowsUninstallCommand : UninstallCommand
    {
        /// <summary>
        /// Uninstall JSON uses its own names, so install JSON does not fill these.
        /// </summary>
        [JsonPropertyName("pathToUninstaller")]
        public string UninstallerPath { get; set; }

        [JsonPropertyName("argsToUninstall")]
        public string Arguments { get; set; }

        public static WindowsUninstallCommand Create(string jsonStr)
        {
            return JsonSerializer.Deserialize<WindowsUninstallCommand>(jsonStr);
        }
    }

    public class LinuxUninstallCommand : UninstallCommand
    {
        /// <summary>
        /// Same JSON names as LinuxInstallCommand, so one payload parses as either.
        /// </summary>
        [JsonPropertyName("packageNameInRepo")]
        public string RepoPackageName { get; set; }

        [JsonPropertyName("packageVersionInRepo")]
        public string RepoPackageVersion { get; set; }
        public static LinuxUninstallCommand Create(string jsonStr)
        {
           
            return JsonSerializer.Deserialize<LinuxUninstallCommand>(jsonStr);
        }
    }
}
