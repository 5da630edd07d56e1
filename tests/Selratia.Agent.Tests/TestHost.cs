/*
 * Each Start creates its own temporary folder for the SQLite file and the package cache and loads
 * configuration from memory. It registers the real application and infrastructure services, then
 * the fakes, and finally creates the database and the registration. The host is built but never
 * started, so hosted services stay idle while tests resolve services and run jobs directly.
 */
using System.IO.Abstractions;
using System.IO.Abstractions.TestingHelpers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Quartz;
using Selratia.Agent.Application;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Application.Jobs;
using Selratia.Agent.Infrastructure;
using Selratia.Agent.Infrastructure.Data;
using Selratia.Agent.Infrastructure.Registration;

namespace Selratia.Agent.Tests;

/// <summary>
/// The agent's services joined as the program joins them, on a new SQLite file, with the fake
/// server and machine in place of the management server and the computer.
/// </summary>
public static class TestHost
{
    /// <summary>
    /// A fresh GUID per call keeps tests from sharing files; the folders are not deleted
    /// afterwards.
    /// </summary>
    public static string NewFolder() => Directory.CreateDirectory(
        Path.Combine(Path.GetTempPath(), "selratia-tests", Guid.NewGuid().ToString())).FullName;

    public static async Task<IHost> Start(FakeServer server, FakeCommandService machine, bool realFileSystem = false)
    {
        var folder = NewFolder();
        // Retry delays of 10 ms keep the retrying code fast in tests.
        var host = Host.CreateDefaultBuilder()
            .ConfigureLogging(logging => logging.ClearProviders())
            .ConfigureAppConfiguration(configuration => configuration.AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["ConnectionStrings:SelratiaAgentDatabase"] = $"Data Source={Path.Combine(folder, "agent.db")}",
                ["Api:Address"] = "http://127.0.0.1:1",
                ["Platform:Type"] = "Linux_Deb",
                ["Platform:Architecture"] = "x64",
                ["PackageInstallation:CacheDirectory"] = Path.Combine(folder, "cache"),
                ["PackageInstallation:MaxCacheSizeMB"] = "100",
                ["PackageInstallation:DelayEvaluationCycle"] = "06:00:00",
                ["Installation:DelayRetryApiRequest"] = "00:00:00.01",
                ["Installation:DelayRetryRegistrationResultRequest"] = "00:00:00.01",
                ["Gpg:InstallCommandTimeout"] = "00:00:05",
            }))
            .ConfigureServices(services =>
            {
                // Quartz keeps the logger factory in a static, which outlives each test's host.
                services.AddSingleton<ILoggerFactory>(NullLoggerFactory.Instance);
                services.AddApplicationServices();
                services.AddInfrastructureServices();
                services.AddQuartz(q => q.AddJob<SingleScheduleJob>(j => j
                    .WithIdentity(CollectInventoryJob.ScheduleJobKey)
                    .UsingJobData("JobKeyName", CollectInventoryJob.Key.Name)
                    .StoreDurably(true)));
                // These are registered after the real services, so the fakes are the ones resolved
                // wherever a single service is requested, since the last registration wins.
                server.Register(services);
                services.AddSingleton<ICommandService>(machine);
                services.AddSingleton<IPackageDetectionService>(machine);
                if (!realFileSystem)
                {
                    // /etc/profile.d is created beforehand so code writing there finds its
                    // directory; realFileSystem keeps the real file system instead.
                    var fileSystem = new MockFileSystem();
                    fileSystem.Directory.CreateDirectory("/etc/profile.d");
                    services.AddSingleton<IFileSystem>(fileSystem);
                }
            })
            .Build();
        // The database must exist before the registration is initialized.
        await host.InitializeDatabaseAsync();
        await host.InitializeRegistration();
        return host;
    }
}
