/*
 * Registers the Application layer's services in one container. It adds MediatR handlers and
 * AutoMapper profiles found by scanning this assembly, singleton schedulers and the remediation
 * services. It also adds the installer pair for the current platform, options bound from
 * configuration sections and the real file system.
 */
using System.IO.Abstractions;
using System.Reflection;
using Selratia.Agent.Application.Common;
using Selratia.Agent.Application.Common.Interfaces.InstallerService;
using Selratia.Agent.Application.InstallerService;
using Selratia.Agent.Application.InstallProcess;
using Selratia.Agent.Application.Remediations;
using Microsoft.Extensions.DependencyInjection;

namespace Selratia.Agent.Application;

public static class DependencyInjection
{
    /// <summary>
    /// The Application's requests, mappings, schedulers and options. The installer and the install
    /// process are the platform's own: Windows' on Windows, Linux' elsewhere.
    /// </summary>
    public static IServiceCollection AddApplicationServices(this IServiceCollection services)
    {
        var assembly = Assembly.GetExecutingAssembly();
        // Handlers and mapping profiles are found by scanning the executing assembly, so a new
        // handler placed in this project needs no registration line of its own.
        services.AddMediatR(cfg => cfg.RegisterServicesFromAssembly(assembly).AddPipelineLogging());
        services.AddAutoMapper(assembly);

        services.AddSingleton<MaintenanceWindowsScheduler>();
        services.AddSingleton<DeploymentsScheduler>();
        services.AddSingleton<EvaluationCycleScheduler>();
        services.AddRemediations();

        // The platform is checked once, at registration. Each branch registers an install process
        // and an installer service that belong together.
        if (OperatingSystem.IsWindows())
        {
            services.AddSingleton<InstallProcess.InstallProcess, WindowsInstallProcess>();
            services.AddSingleton<IInstallerService, WindowsInstallerService>();
        }
        else
        {
            services.AddSingleton<InstallProcess.InstallProcess, LinuxInstallProcess>();
            services.AddSingleton<IInstallerService, LinuxInstallerService>();
        }

        services.AddOptions<InstallationOptions>().BindConfiguration(InstallationOptions.Section);
        services.AddOptions<GpgOptions>().BindConfiguration(GpgOptions.Section);
        services.AddOptions<PlatformOptions>().BindConfiguration(PlatformOptions.Section);
        // Unlike the three lines above, this section name is written inline rather than taken from
        // a Section constant on the options type.
        services.AddOptions<PackageInstallationOptions>().BindConfiguration("PackageInstallation");

        services.AddSingleton<IFileSystem, FileSystem>();
        return services;
    }
}
