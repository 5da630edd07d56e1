/*
 * Detects installed packages on Linux. The abstract layer accepts only repository detection
 * methods and hands them to a package-manager-specific Detect. The RPM variant runs rpm to list
 * the installed versions of the named package and reports it as installed when any output line
 * equals the required version.
 */
using CliWrap;
using CliWrap.EventStream;
using Selratia.Agent.Domain.Entities.Packages;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Selratia.Agent.Infrastructure.Services.PackageDetectionService;

public abstract class LinuxPackageDetectionService : PackageDetectionService
{
    protected LinuxPackageDetectionService(ILogger<LinuxPackageDetectionService> logger) : base(logger)
    {
    }

    protected abstract Task<bool> Detect(DetectionMethodRepository detectionMethod);

    /// <summary>
    /// Only repository-based methods are accepted on Linux; any other detection method type throws,
    /// which the base Detect turns into a Failed status.
    /// </summary>
    protected override Task<bool> Process(DetectionMethod detectionMethod)
    {
        if (detectionMethod is not DetectionMethodRepository repository)
            throw new ArgumentOutOfRangeException(nameof(detectionMethod), detectionMethod, "Недопустимый метод определения установки.");

        return Detect(repository);
    }
}

public class LinuxRpmPackageDetectionService : LinuxPackageDetectionService
{
    public LinuxRpmPackageDetectionService(ILogger<LinuxRpmPackageDetectionService> logger) : base(logger)
    {
    }

    protected override async Task<bool> Detect(DetectionMethodRepository detectionMethod)
    {
        // The query-format option is added unescaped, so the option and its format travel as
        // separate arguments, and rpm expands the literal backslash-n into a newline, giving one
        // version per line.
        var cmd = Cli.Wrap("rpm")
            .WithArguments(args => args
            .Add("-qa")
            .Add(@"--qf %{VERSION}\n", false)
            .Add(detectionMethod.Name))
            .WithValidation(CommandResultValidation.None);

        return await cmd
            .ListenAsync()
            .OfType<StandardOutputCommandEvent>()
            .AnyAsync(ce => ce.Text == detectionMethod.Version);
    }
}
