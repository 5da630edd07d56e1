using Selratia.Agent.DesktopApp.Services;
using Selratia.Agent.DesktopApp.Services.DeploymentService;
using Selratia.Agent.Service;
using static Selratia.Agent.Service.DeploymentService;
using Google.Protobuf.WellKnownTypes;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Selratia.Agent.DesktopApp.GrpcServices.Deployments
{
    public class DeploymentGrpcService : IDeploymentService
    {
        /// <summary>
        /// Generated gRPC client, created once in the constructor and shared by all three methods.
        /// </summary>
        private readonly DeploymentServiceClient _client;

        public DeploymentGrpcService()
        {
            var channel = NamedPipeChannelFactory.Create();
            _client = new DeploymentServiceClient(channel);
        }

        public async Task<GetAvailableAppDeploymentsResult> GetAvailableAppDeployments(CancellationToken cancellationToken = default)
        {
            try
            {
                // The cancellation token reaches only the gRPC call; once the reply arrives, the
                // mapping below always runs to completion.
                var result = await _client.GetAvailableAppDeploymentsAsync(new Google.Protobuf.WellKnownTypes.Empty(), cancellationToken: cancellationToken);
                return new GetAvailableAppDeploymentsResult
                {
                    Deployments = result.Deployments.Select(d => new GetAvailableAppDeploymentsResult.Deployment
                    {
                        Availability = d.Availability.ToDomain(),
                        Action = d.Action.ToDomain(),
                        Package = new GetAvailableAppDeploymentsResult.Package
                        {
                            Id = d.Package.Id,
                            AppName = d.Package.AppName,
                            AppVersion = d.Package.AppVersion,
                            AppVendor = d.Package.AppVendor,
                            DetectionStatus = d.Package.DetectionStatus.ToDomain()
                        }
                    }).ToArray()
                };
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<GetAvailableScriptDeploymentsResult> GetAvailableScriptDeployments(CancellationToken cancellationToken = default)
        {
            try
            {
                // Unlike app deployments, script deployments have no Action or DetectionStatus;
                // only availability and the package's id, name and commentary are copied.
                var result = await _client.GetAvailableScriptDeploymentsAsync(new Google.Protobuf.WellKnownTypes.Empty(), cancellationToken: cancellationToken);
                return new GetAvailableScriptDeploymentsResult
                {
                    Deployments = result.Deployments.Select(d => new GetAvailableScriptDeploymentsResult.Deployment
                    {
                        Availability = d.Availability.ToDomain(),
                        Package = new GetAvailableScriptDeploymentsResult.Package
                        {
                            Id = d.Package.Id,
                            Name = d.Package.Name,
                            Commentary = d.Package.Commentary
                        }
                    }).ToArray()
                };
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<string> Run(int packageId, bool uninstall)
        {
            // Run takes no cancellation token, so the caller cannot cancel this call.
            var result = await _client.RunAsync(new RunRequest
            {
                PackageId = packageId,
                Uninstall = uninstall
            });
            // Returns the service's Error field unchanged and leaves its meaning to the caller;
            // gRPC call failures throw from the await above.
            return result.Error;
        }
    }
}
