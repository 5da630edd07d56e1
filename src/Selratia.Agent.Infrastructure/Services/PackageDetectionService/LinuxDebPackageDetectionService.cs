/*
 * Decides whether a Debian package is installed at one exact version by running dpkg-query for the
 * package name and checking each line it prints.
 */
using Selratia.Agent.Domain.Entities.Packages;
using CliWrap;
using CliWrap.EventStream;
using Microsoft.Extensions.Logging;
namespace Selratia.Agent.Infrastructure.Services.PackageDetectionService;

public class LinuxDebPackageDetectionService: LinuxPackageDetectionService
{

    public LinuxDebPackageDetectionService(ILogger<LinuxDebPackageDetectionService> logger) : base(logger) 
    {
    }

    protected override async Task<bool> Detect(DetectionMethodRepository detectionMethod)
    {
        // Each output line is the version, a tab, then the status word, so version 1.2.3 matches
        // only the line "1.2.3\tinstalled", not "1.2.3\tconfig-files" or "1.2.4\tinstalled".
        var cmd = Cli.Wrap("dpkg-query")
            .WithArguments(args => 
                args.Add("-f=${Version}\\t${db:Status-Status}\\n")
                    .Add("-W")
                    .Add(detectionMethod.Name)
            )
            .WithValidation(CommandResultValidation.None);


        // Non-zero exit codes are not treated as failures, so an unknown package yields no
        // matching line and returns false.
        return await cmd.ListenAsync()
            .OfType<StandardOutputCommandEvent>()
            .AnyAsync(ce => ce.Text == $"{detectionMethod.Version}\tinstalled");

    }

}
