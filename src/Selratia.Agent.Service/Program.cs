/*
 * Parses the command line into one of three verbs, each with its own options type, and builds a
 * host for it through the local Run function. Run sets up the parts shared by all verbs: Serilog,
 * application and infrastructure services, and a Quartz scheduler backed by SQLite. The verb's
 * delegate then adds its own services. Run initializes the database and registration, then runs
 * the verb's action on the built host. The exit code is the action's result, -1 on a parse error,
 * or -2 when registration is in WaitDelete.
 */
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Infrastructure;
using Selratia.Agent.Infrastructure.Data;
using Selratia.Agent.Infrastructure.Registration;
using Selratia.Agent.Service;
using Selratia.Agent.Service.Options;
using Selratia.Agent.Service.RunOptions;
using CommandLine;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;
using Selratia.Agent.Application;
using Quartz;
using Selratia.Agent.Domain.Enums;
using Selratia.Agent.Application.Jobs;
using Microsoft.Extensions.Hosting;
using Serilog.Extensions.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Extensions.Hosting.Systemd;
using Selratia.Agent.Application.Remediations;
using RegistrationStatus = Selratia.Agent.Domain.Enums.RegistrationStatus;

internal class Program
{
    private static async Task<int> Main(string[] args)
    {
        // MapResult calls whichever lambda matches the verb that args parsed into; if parsing
        // fails, the last lambda runs instead.
        return await Parser.Default.ParseArguments<DeployOSOptions, DeployAgentOptions, RunAsServiceOptions>(args).MapResult(
            async (DeployOSOptions opts) =>
            {
                // The host is built but never started, so hosted services such as the Quartz
                // scheduler do not run; OsDeploymentService's return value becomes the exit code.
                return await Run(
                    async host =>
                    {
                        var service = host.Services.GetRequiredService<OsDeploymentService>();
                        return await service.ExecuteAsync(opts.DeploymentId, opts.ComputerId, CancellationToken.None);
                    },
                    hostBuilder =>
                    {
                        hostBuilder.ConfigureServices((hostContext, services) =>
                        {
                            services.AddSingleton<OsDeploymentService>();
                        });
                    }
                );
            },
            async (DeployAgentOptions opts) =>
            {
                return await Run(
                    async host =>
                    {
                        // RunAsync returns only when the host shuts down, after which the process
                        // exits with 0.
                        await host.RunAsync();
                        return 0;
                    },
                    hostBuilder =>
                    {
                        hostBuilder
                            .ConfigureServices((hostContext, services) =>
                            {
                                // The parsed options are registered as a singleton so that
                                // AgentDeploymentWorker's constructor can receive them.
                                services.AddSingleton(opts);
                                services.Configure<AgentHubOptions>(hostContext.Configuration.GetSection(AgentHubOptions.Section));
                                
                                // The generic host starts hosted services in registration order,
                                // so GrpcServer starts before the install worker and the remaining
                                // workers.
                                services.AddHostedService<GrpcServer>();
                                // This worker is what sets the deploy verb apart; the service verb
                                // registers ManualInstallWorker in its place and does not register
                                // options.
                                services.AddHostedService<AgentDeploymentWorker>();
                                services.AddHostedService<AgentHubWorker>();
                                services.AddHostedService<DeploymentWorker>();
                                services.AddHostedService<EvaluationCycleWorker>();
                            })
                            .UseWindowsService()
                            .UseSystemd();
                    }
                );
            },
            async (RunAsServiceOptions opts) =>
            {
                return await Run(
                    async host =>
                    {
                        await host.RunAsync();
                        return 0;
                    },
                    hostBuilder =>
                    {
                        hostBuilder
                            .ConfigureServices((hostContext, services) =>
                            {
                                services.Configure<AgentHubOptions>(hostContext.Configuration.GetSection(AgentHubOptions.Section));

                                services.AddHostedService<GrpcServer>();
                                services.AddHostedService<ManualInstallWorker>();
                                services.AddHostedService<AgentHubWorker>();
                                services.AddHostedService<DeploymentWorker>();
                                services.AddHostedService<EvaluationCycleWorker>();
                            })
                            .UseWindowsService()
                            .UseSystemd();
                    }
                );
            },
            async errs => {
                // если ошибки парсинга
                return await Task.FromResult(-1);
            });

        // Local function that captures args and is shared by all three verbs; configureDelegate
        // runs after the common setup.
        async Task<int> Run(Func<IHost, Task<int>> action, Action<IHostBuilder>? configureDelegate = null)
        {
            // Relative paths then resolve against the executable's folder rather than the
            // directory the process was started from.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            // CreateDefaultBuilder loads configuration, including args; Serilog is configured from
            // that configuration, and writeToProviders false keeps log events out of the other
            // logging providers.
            var hostBuilder = Host.CreateDefaultBuilder(args)
                .UseSerilog((hostingContext, loggerConfiguration) => loggerConfiguration.ReadFrom.Configuration(hostingContext.Configuration), preserveStaticLogger: false, writeToProviders: false)
               .ConfigureServices((hostContext, services) =>
               {
                   services.AddApplicationServices();
                   services.AddInfrastructureServices();
                   services.AddSingleton<ClientService>();
                   // IClientService resolves to the same ClientService singleton, not to a second
                   // instance.
                   services.AddSingleton<IClientService>(sp => sp.GetRequiredService<ClientService>());

                   services.Configure<QuartzOptions>(options =>
                   {
                   });

                   services.AddQuartz(q =>
                   {
                       q.UsePersistentStore(c =>
                       {
                           // With UseProperties set, Quartz stores JobDataMap entries as string
                           // properties, so job data values must be strings.
                           c.UseProperties = true;
                           c.UseMicrosoftSQLite(sqliteOptions =>
                           {
                               sqliteOptions.UseDriverDelegate<Quartz.Impl.AdoJobStore.SQLiteDelegate>();
                               // Jobs and triggers persist in SQLite under this connection string,
                               // so scheduled work survives a restart.
                               sqliteOptions.ConnectionStringName = "SelratiaAgentDatabase";
                           });
                           c.UseSystemTextJsonSerializer();
                       });

                       // StoreDurably keeps the job stored even with no trigger; RequestRecovery
                       // makes Quartz re-run it if the scheduler stopped while it was executing.
                       q.AddJob<CollectInventoryJob>(j => j
                           .WithIdentity(CollectInventoryJob.Key)
                           .StoreDurably(true)
                           .RequestRecovery(true));
                       // A SingleScheduleJob is stored under each target's schedule key, with the
                       // target job's key name in JobKeyName.
                       q.AddJob<SingleScheduleJob>(j => j
                           .WithIdentity(CollectInventoryJob.ScheduleJobKey)
                           .UsingJobData("JobKeyName", CollectInventoryJob.Key.Name)
                           .StoreDurably(true)
                           .RequestRecovery(true));

                       q.AddJob<LoadDeploymentsJob>(j => j
                           .WithIdentity(LoadDeploymentsJob.Key)
                           .StoreDurably(true)
                           .RequestRecovery(true));
                       q.AddJob<SingleScheduleJob>(j => j
                           .WithIdentity(LoadDeploymentsJob.ScheduleJobKey)
                           .UsingJobData("JobKeyName", LoadDeploymentsJob.Key.Name)
                           .StoreDurably(true)
                           .RequestRecovery(true));
                       // Triggered by DeploymentWorker once the agent is configured.
                       q.AddJob<InitRemediationsJob>(j => j
                           .WithIdentity(InitRemediationsJob.Key)
                           .StoreDurably(true));
                   });

                   services.AddQuartzHostedService(options =>
                   {
                       // On shutdown the scheduler waits for jobs that are running instead of
                       // interrupting them.
                       options.WaitForJobsToComplete = true;
                   });
               });

            // Applied after the common setup, so verb-specific services are added on top of it.
            configureDelegate?.Invoke(hostBuilder);

            var host = hostBuilder
               .Build();

            var logger = host.Services.GetService<Microsoft.Extensions.Logging.ILogger<Program>>();
            logger.LogInformation("Сервис агента запущен с аргументами: {Arguments}.", args);

            // The database and then the registration are initialized before the action starts the
            // host, so both are ready before any hosted service runs.
            await host.InitializeDatabaseAsync();
            await host.InitializeRegistration();

            var registration = host.Services.GetService<IRegistration>();
            int result;
            // In WaitDelete the action never runs, so no host is started and the process exits
            // with -2.
            if (registration.RegistrationStatus == RegistrationStatus.WaitDelete)
            {
                result = -2;
            }
            else
            {
                result = await action(host);
            }

            // Flushes buffered events of the static Serilog logger before the process exits.
            Log.CloseAndFlush();

            return result;
        }
    }
}
