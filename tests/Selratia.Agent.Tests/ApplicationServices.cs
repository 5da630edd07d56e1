using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Selratia.Agent.Application;

namespace Selratia.Agent.Tests;

/// <summary>
/// The Application's services as the agent joins them, with the test's stand-ins for what
/// Infrastructure provides.
/// </summary>
public static class ApplicationServices
{
    public static ServiceProvider Build(Action<IServiceCollection> configure, Dictionary<string, string?>? settings = null)
    {
        var cacheDirectory = Path.Combine(Path.GetTempPath(), "selratia-tests", Guid.NewGuid().ToString());
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["Platform:Type"] = "Linux_Deb",
                ["Platform:Architecture"] = "x64",
                ["PackageInstallation:CacheDirectory"] = cacheDirectory,
                ["PackageInstallation:MaxCacheSizeMB"] = "100",
                ["Installation:DelayRetryApiRequest"] = "00:00:00.01",
                ["Installation:DelayRetryRegistrationResultRequest"] = "00:00:00.01",
                ["Gpg:InstallCommandTimeout"] = "00:00:05",
            })
            .AddInMemoryCollection(settings ?? new())
            .Build();
        var services = new ServiceCollection()
            .AddLogging()
            .AddSingleton<IConfiguration>(configuration)
            .AddApplicationServices();
        configure(services);
        return services.BuildServiceProvider();
    }
}
