/*
 * Returns the deployments of script packages that are on offer right now, read from the database
 * and projected into response records through AutoMapper. The handler filters the Deployments set
 * by package type and time window. ProjectTo then uses the Mapping profile nested in the response
 * to build the query, so only the availability and the package's Id, Name and Commentary are read.
 * The filter needs no call order or shared state beyond the injected context and mapper.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Ardalis.GuardClauses;


namespace Selratia.Agent.Application.Deployments.Queries.GetAvailableScriptDeployments;
/// <summary>
/// Carries no parameters; the result depends only on the stored deployments and the current UTC
/// time.
/// </summary>
public record GetAvailableScriptDeploymentsQuery : IRequest<GetAvailableScriptDeploymentsQueryResponse>;

public class GetAvailableScriptDeploymentsQueryHandler : IRequestHandler<GetAvailableScriptDeploymentsQuery, GetAvailableScriptDeploymentsQueryResponse>
{
    private readonly IAgentDbContext _dbContext;
    private readonly IMapper _mapper;

    public GetAvailableScriptDeploymentsQueryHandler(IAgentDbContext dbContext, IMapper mapper)
    {
        _dbContext = Guard.Against.Null(dbContext);
        _mapper = Guard.Against.Null(mapper);
    }

    public async Task<GetAvailableScriptDeploymentsQueryResponse> Handle(GetAvailableScriptDeploymentsQuery request, CancellationToken cancellationToken)
    {
        // Taken once, so every comparison in the filter uses the same instant; stored times are
        // compared against a UTC value.
        var now = DateTime.UtcNow;

        // Active means started, not yet stopped (a null StopAt never stops), and either Available
        // or Mandatory with its deadline still ahead. Comparisons are strict, so a deployment whose
        // StartAt equals now is left out until the next query.
        var deployments = await _dbContext.Deployments
            .Where(d => d.Package.Type == PackageType.Script && d.StartAt < now && (d.StopAt == null || d.StopAt > now) && 
            ((d.Availability == DeploymentAvailability.Mandatory && d.DeadlineAt > now) || d.Availability == DeploymentAvailability.Available))
            .ProjectTo<GetAvailableScriptDeploymentsQueryResponse.Deployment>(_mapper.ConfigurationProvider)
            .ToArrayAsync(cancellationToken);

        // When nothing matches, Deployments is an empty array rather than null.
        return new GetAvailableScriptDeploymentsQueryResponse 
        { 
            Deployments = deployments
        };
    }
}

public record GetAvailableScriptDeploymentsQueryResponse
{
    public required IReadOnlyCollection<Deployment> Deployments { get; init; }
    public GetAvailableScriptDeploymentsQueryResponse() { }
    private class Mapping : Profile
    {
        public Mapping()
        {
            CreateMap<Domain.Entities.Deployment, Deployment>();
            // Include applies the Package map to the ScriptPackage subtype too, so a script
            // deployment's package maps into the same Package record.
            CreateMap<Domain.Entities.Package, Package>().Include<Domain.Entities.ScriptPackage, Package>();
            CreateMap<Domain.Entities.ScriptPackage, Package>();
        }
    }

    public record Deployment
    {
        public required DeploymentAvailability Availability { get; init; }
        public required Package Package { get; init; }
    }

    public record Package
    {
        public required int Id { get; init; }
        public required string Name { get; init; }
        /// <summary>
        /// Required yet nullable: the value must be set, but null is allowed for a package with no
        /// commentary.
        /// </summary>
        public required string? Commentary { get; init; }
    }
}
