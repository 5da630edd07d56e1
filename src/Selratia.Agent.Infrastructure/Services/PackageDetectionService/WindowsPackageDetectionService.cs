/*
 * Detects installed packages on Windows by detection method type. It checks for a folder on disk
 * (optionally a file in it), for a key under HKEY_LOCAL_MACHINE (optionally a named value), or for
 * an entry in the 64-bit or 32-bit uninstall list whose DisplayName and DisplayVersion both match.
 * Every check runs synchronously and returns a completed task.
 */
using Selratia.Agent.Domain.Entities.Packages;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Selratia.Agent.Infrastructure.Services.PackageDetectionService;

public class WindowsPackageDetectionService : PackageDetectionService
{
    public WindowsPackageDetectionService(ILogger<WindowsPackageDetectionService> logger) : base(logger)
    {
    }

    /// <summary>
    /// Windows supports folder, registry and uninstall-list checks; any other method type throws
    /// and ends up as Failed.
    /// </summary>
    protected override Task<bool> Process(DetectionMethod detectionMethod)
    {
        return detectionMethod switch
        {
            DetectionMethodFileSystem dir => Detect(dir),
            DetectionMethodRegistry registry => Detect(registry),
            DetectionMethodRepository component => Detect(component),
            _ => throw new ArgumentOutOfRangeException(nameof(detectionMethod), detectionMethod, "Недопустимый метод определения установки"),
        };
    }

    static Task<bool> Detect(DetectionMethodFileSystem detectionMethod)
    {
        // Environment variables such as %ProgramFiles% are expanded first, so stored paths need
        // not be machine-specific.
        var expandDir = Environment.ExpandEnvironmentVariables(detectionMethod.Directory);

        if (!Directory.Exists(expandDir))
            return Task.FromResult(false);

        if (detectionMethod.File is null)
            return Task.FromResult(true);

        return Task.FromResult(File.Exists(Path.Combine(expandDir, detectionMethod.File)));
    }

    private static Task<bool> Detect(DetectionMethodRegistry detectionMethod)
    {
        // Only HKEY_LOCAL_MACHINE is searched, and OpenSubKey returns null for an absent key,
        // which counts as not installed.
        using var key = Registry.LocalMachine.OpenSubKey(detectionMethod.Key);
        if (key is null)
        {
            return Task.FromResult(false);
        }

        if (detectionMethod.ValueName is null)
            return Task.FromResult(true);

        // Only the presence of the value is checked; its data is not compared.
        return Task.FromResult(key.GetValueNames().Contains(detectionMethod.ValueName));
    }

    private static Task<bool> Detect(DetectionMethodRepository detectionMethod)
    {
        string[] uninstallKeys =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
        };

        // Both the native list and the Wow6432Node list are searched, so 32-bit installs on 64-bit
        // Windows are found too, and a missing list is skipped.
        foreach (var uninstallKey in uninstallKeys)
        {
            using var key = Registry.LocalMachine.OpenSubKey(uninstallKey);
            if (key is null)
                continue;

            foreach (var subKeyName in key.GetSubKeyNames())
            {
                using var subKey = key.OpenSubKey(subKeyName);

                // An entry without DisplayName or DisplayVersion reads as null and cannot match a
                // non-null name or version. The comparison is exact, so 10.0 does not match
                // 10.0.1.
                var displayName = (string)subKey!.GetValue("DisplayName");
                var displayVersion = (string)subKey!.GetValue("DisplayVersion");

                if (displayName == detectionMethod.Name && displayVersion == detectionMethod.Version)
                    return Task.FromResult(true);
            }
        }

        return Task.FromResult(false);
    }
}
