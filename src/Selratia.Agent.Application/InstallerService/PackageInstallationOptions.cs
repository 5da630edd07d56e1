/*
 * Settings record for package installation. WindowsInstallerService reads DelayWindowsPostInstall
 * from it to pause after each command.
 */
using System;
using Ardalis.GuardClauses;

namespace Selratia.Agent.Application.InstallerService
{
    public record PackageInstallationOptions
    {
        public string CacheDirectory { get; init; }
        public Common.RetryPolicy DownloadRetryPolicy { get; init; }
        public uint MaxCacheSizeMB { get; init; }
        public TimeSpan DelayWindowsPostInstall { get; init; }
        public TimeSpan DelayEvaluationCycle { get; init; }
    }
}
