/*
 * Reads the Application-package deployments that are active at the current UTC time, projects each
 * one through AutoMapper into the response's Deployment shape, and returns them together in one
 * response.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Domain.Enums;
using Ardalis.GuardClauses;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace Selratia.Agent.Application.Deployments.Queries.GetAvailableAppDeployments;

public record GetAvailableAppDeploymentsQuery : IRequest<GetAvailableAppDeploymentsQueryResponse>;

public class GetAvailableAppDeploymentsQueryHandler : IRequestHandler<GetAvailableAppDeploymentsQuery, GetAvailableAppDeploymentsQueryResponse>
{
    private readonly IAgentDbContext _dbContext;
    private readonly IMapper _mapper;

    public GetAvailableAppDeploymentsQueryHandler(IAgentDbContext dbContext, IMapper mapper)
    {
        // Guard.Against.Null throws ArgumentNullException for a null dependency and otherwise
        // returns it, so the handler never stores a null.
        _dbContext = Guard.Against.Null(dbContext);
        _mapper = Guard.Against.Null(mapper);
    }

    /// <summary>
    /// The filter matches the script query except that it asks for Application packages; the time
    /// rules should be kept the same in both.
    /// </summary>
    public async Task<GetAvailableAppDeploymentsQueryResponse> Handle(GetAvailableAppDeploymentsQuery request, CancellationToken cancellationToken)
    {
        // Read the clock once so that every condition in the filter uses the same instant.
        var now = DateTime.UtcNow;

        // Example: at 10:00, a Mandatory deployment started at 09:00 with a null StopAt and a
        // DeadlineAt of 10:00 is excluded because the deadline check is strict, while an Available
        // deployment with the same times is included.
        var deployments = await _dbContext.Deployments
            .Where(d => d.Package.Type == PackageType.Application && d.StartAt < now && (d.StopAt == null || d.StopAt > now) &&
            ((d.Availability == DeploymentAvailability.Mandatory && d.DeadlineAt > now) || d.Availability == DeploymentAvailability.Available))
            .ProjectTo<GetAvailableAppDeploymentsQueryResponse.Deployment>(_mapper.ConfigurationProvider)
            .ToArrayAsync(cancellationToken);

        return new GetAvailableAppDeploymentsQueryResponse
        {
            Deployments = deployments
        };
    }
}
