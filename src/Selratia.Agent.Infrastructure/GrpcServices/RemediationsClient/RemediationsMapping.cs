/*
 * Registers the AutoMapper maps for the remediation client. Incoming pack, deployment, remediation
 * and script messages become contract DTOs, and outgoing deployment, script and command results
 * become wire messages. Every map matches members by name.
 */
using AutoMapper;
using Selratia.Agent.Api.v1;
using static Selratia.Agent.Api.v1.Dto.Types;
using Remediations.Contracts;

namespace Selratia.Agent.Infrastructure.GrpcServices.RemediationsClient;

public class RemediationsMapping : Profile
{
    public RemediationsMapping()
    {
        CreateMap<RemediationDeployment, RemediationDeploymentDto>();

        CreateMap<RemediationPackDataResponse, RemediationPackDto>();

        CreateMap<Api.v1.Dto.Types.Remediation, Remediations.Contracts.RemediationDto>();

        CreateMap<ScriptData, Remediations.Contracts.ScriptDataDto>();

        CreateMap<RemediationDeploymentResult, RemediationDeploymentResultData>();

        CreateMap<RemediationScriptsResult, RemediationResultData>();

        CreateMap<RunCommandResultDto, RunCommandResult>();
    }
}
