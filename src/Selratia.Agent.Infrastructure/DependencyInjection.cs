/*
 * Registers the agent's infrastructure in the DI container: a SQLite EF Core context, the
 * registration singleton, AutoMapper profiles from this assembly, one gRPC client per server API,
 * and the wrappers that implement the Application's service interfaces over those clients. Each
 * client takes its address from ApiOptions when the factory builds it. Each client also passes
 * through the shared ExceptionInterceptor and reads IRegistration on every call for its metadata.
 * The package detection service is picked from PlatformOptions when it is first resolved.
 */
using System.Reflection;
using Grpc.Net.ClientFactory;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Secrets.VaultService;
using Secrets.VaultService.Interfaces;
using Selratia.Agent.Application.Common;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Application.Common.Interfaces.AgentService;
using Selratia.Agent.Application.Common.Interfaces.DeploymentService;
using Selratia.Agent.Application.Common.Interfaces.InventoryService;
using Selratia.Agent.Application.Common.Interfaces.MaintenanceWindowService;
using Selratia.Agent.Application.Common.Interfaces.OsDeploymentService;
using Selratia.Agent.Application.Common.Interfaces.PackageService;
using Selratia.Agent.Application.Common.Interfaces.PlatformService;
using Selratia.Agent.Application.Remediations;
using Selratia.Agent.Domain.Enums;
using Selratia.Agent.Infrastructure.Data;
using Selratia.Agent.Infrastructure.GrpcServices.AgentService;
using Selratia.Agent.Infrastructure.GrpcServices.DeploymentService;
using Selratia.Agent.Infrastructure.GrpcServices.Interceptors;
using Selratia.Agent.Infrastructure.GrpcServices.InventoryService;
using Selratia.Agent.Infrastructure.GrpcServices.MaintenanceWindowService;
using Selratia.Agent.Infrastructure.GrpcServices.OsDeploymentService;
using Selratia.Agent.Infrastructure.GrpcServices.PackageService;
using Selratia.Agent.Infrastructure.GrpcServices.PlatformService;
using Selratia.Agent.Infrastructure.GrpcServices.RemediationsClient;
using Selratia.Agent.Infrastructure.Registration;
using Selratia.Agent.Infrastructure.Services;
using Selratia.Agent.Infrastructure.Services.PackageDetectionService;
using Selratia.SignalR.Common.Constants;
using Selratia.SignalR.Common.Options;

namespace Selratia.Agent.Infrastructure;

public static class DependencyInjection
{
    /// <summary>
    /// The local database, the server's gRPC clients and the services behind the Application's
    /// interfaces. Every call to the server carries the agent's id and secret.
    /// </summary>
    public static IServiceCollection AddInfrastructureServices(this IServiceCollection services)
    {
        // The connection string is read inside the callback, so it comes from the configuration
        // the provider holds when the context is built, not at registration.
        services.AddDbContext<AgentDbContext>((sp, options) =>
            options.UseSqlite(sp.GetRequiredService<IConfiguration>().GetConnectionString("SelratiaAgentDatabase")));
        // Resolving the interface returns the scoped AgentDbContext itself, so both names share
        // one instance within a scope.
        services.AddScoped<IAgentDbContext>(sp => sp.GetRequiredService<AgentDbContext>());

        // Singleton, so the call credentials below and every other consumer see the same id,
        // secret and status.
        services.AddSingleton<IRegistration, Registration.Registration>();
        services.AddTransient<RegistrationInitializer>();
        services.AddAutoMapper(Assembly.GetExecutingAssembly());

        // Address must be an absolute URI, otherwise the Uri constructor in AddGrpcClient throws
        // when a client is first created.
        services.AddOptions<ApiOptions>().BindConfiguration(ApiOptions.Section);
        // Registered in the container because AddInterceptor<T> resolves it from there; all eight
        // clients share this one instance.
        services.AddSingleton<ExceptionInterceptor>();
        AddGrpcClient<Api.v1.AgentService.AgentServiceClient>(services);
        AddGrpcClient<Api.v1.DeploymentService.DeploymentServiceClient>(services);
        AddGrpcClient<Api.v1.PackageService.PackageServiceClient>(services);
        AddGrpcClient<Api.v1.PlatformService.PlatformServiceClient>(services);
        AddGrpcClient<Api.v1.InventoryService.InventoryServiceClient>(services);
        AddGrpcClient<Api.v1.MaintenanceWindowService.MaintenanceWindowServiceClient>(services);
        AddGrpcClient<Api.v1.OsDeploymentService.OsDeploymentServiceClient>(services);
        AddGrpcClient<Api.v1.RemediationService.RemediationServiceClient>(services);

        // Callers depend on these Application interfaces rather than on the generated clients,
        // which each wrapper receives from the client factory.
        services.AddTransient<IAgentService, AgentGrpcService>();
        services.AddTransient<IDeploymentService, DeploymentGrpcService>();
        services.AddTransient<IPackageService, PackageGrpcService>();
        services.AddTransient<IPlatformService, PlatformGrpcService>();
        services.AddTransient<IInventoryService, InventoryGrpcService>();
        services.AddTransient<IMaintenanceWindowService, MaintenanceWindowGrpcService>();
        services.AddTransient<IOsDeploymentService, OsDeploymentGrpcService>();
        services.AddTransient<IRemediationsGrpcClient, RemediationsGrpcClient>();

        services.AddSingleton<IDownloader, HttpDownloader>();
        services.AddSingleton<ICommandService, CommandService>();
        services.AddSingleton<ILogSerializer, JsonLogSerializer>();
        services.AddHttpClient<ISecretsValuesService, SecretsValuesService>();
        // Windows gets the Windows detector, Linux_Rpm and Linux_Alt share the RPM one, and any
        // other value falls through to the Debian detector; ActivatorUtilities fills each
        // constructor from the container.
        services.AddSingleton<IPackageDetectionService>(sp =>
            sp.GetRequiredService<IOptions<PlatformOptions>>().Value.Type switch
            {
                PlatformType.Windows => ActivatorUtilities.CreateInstance<WindowsPackageDetectionService>(sp),
                PlatformType.Linux_Rpm or PlatformType.Linux_Alt => ActivatorUtilities.CreateInstance<LinuxRpmPackageDetectionService>(sp),
                _ => ActivatorUtilities.CreateInstance<LinuxDebPackageDetectionService>(sp)
            });
        return services;
    }

    private static void AddGrpcClient<TClient>(IServiceCollection services) where TClient : class
    {
        services.AddGrpcClient<TClient>((sp, options) =>
                options.Address = new Uri(sp.GetRequiredService<IOptions<ApiOptions>>().Value.Address))
            .AddInterceptor<ExceptionInterceptor>(InterceptorScope.Client)
            .AddCallCredentials((_, metadata, sp) =>
            {
                // Resolved per call rather than captured once, so calls made before or after
                // registration completes carry whatever id and secret it holds at that moment.
                var registration = sp.GetRequiredService<IRegistration>();
                metadata.Add(Names.AgentIdName, registration.Id.ToString());
                // A null secret is sent as an empty value, since gRPC metadata does not accept a
                // null value.
                metadata.Add(Names.AgentSecretName, registration.Secret ?? string.Empty);
                return Task.CompletedTask;
            })
            .ConfigureChannel(options => options.UnsafeUseInsecureChannelCallCredentials = true);
    }
}
