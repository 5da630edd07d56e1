using Selratia.Agent.Application.Common.Interfaces.AgentService;
using Selratia.Agent.Application.InstallProcess;
using Selratia.Agent.Service.Helpers;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Selratia.Agent.Service
{
    /// <summary>
    /// Worker for the service mode: the computer registers itself with its own name, FQDN and MAC.
    /// </summary>
    public class ManualInstallWorker : BaseInstallWorker
    {
        public ManualInstallWorker(
            ILogger<BaseInstallWorker> logger,
            InstallProcess installProcess,
            IHostApplicationLifetime hostApplicationLifetime)
            : base(logger, installProcess, hostApplicationLifetime)
        {
        }

        protected override RegisterParams GetRegisterParam()
            => new(Inventory.GetName(), Inventory.GetFQDN(), Inventory.GetMacAddress());
    }
}
