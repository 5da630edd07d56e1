/*
 * Reads the agent's registration state through MediatR by projecting the AppSettings table to
 * RegistrationDto with the AutoMapper configuration, so the mapping runs inside the database
 * query.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Selratia.Agent.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace Selratia.Agent.Application.Agent.Queries.GetRegistration;

public record GetRegistrationQuery : IRequest<RegistrationDto>;

public class GetRegistrationQueryHandler : IRequestHandler<GetRegistrationQuery, RegistrationDto>
{
    private readonly IAgentDbContext _dbContext;
    private readonly IMapper _mapper;

    public GetRegistrationQueryHandler(IAgentDbContext dbContext, IMapper mapper)
    {
        _dbContext = dbContext;
        _mapper = mapper;
    }

    public async Task<RegistrationDto> Handle(GetRegistrationQuery request, CancellationToken cancellationToken)
    {
        // FirstAsync throws when AppSettings is empty, so a settings row must exist first; with no
        // ordering, which row comes back among several is not fixed.
        return await _dbContext.AppSettings
            .ProjectTo<RegistrationDto>(_mapper.ConfigurationProvider)
            .FirstAsync(cancellationToken);
    }
}
