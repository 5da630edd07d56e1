using Ardalis.GuardClauses;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Selratia.Agent.Application.Agent.Commands.DeleteAgent;

public record DeleteAgentCommand : IRequest;

/// <summary>
/// The server no longer knows this agent: its id and secret are dropped and the computer waits for
/// the agent to be removed, so the service no longer starts (WaitDelete).
/// </summary>
public class DeleteAgentCommandHandler(ILogger<DeleteAgentCommandHandler> logger, IAgentDbContext dbContext, IRegistration registration)
    : IRequestHandler<DeleteAgentCommand>
{
    private readonly ILogger<DeleteAgentCommandHandler> _logger = Guard.Against.Null(logger);
    private readonly IAgentDbContext _dbContext = Guard.Against.Null(dbContext);
    private readonly IRegistration _registration = Guard.Against.Null(registration);

    public async Task Handle(DeleteAgentCommand request, CancellationToken cancellationToken)
    {
        _logger.LogWarning("Агент не найден на сервере. Регистрация агента удалена.");
        var appSetting = await _dbContext.AppSettings.FirstAsync(cancellationToken);
        appSetting.AgentId = 0;
        appSetting.AgentSecret = null;
        appSetting.RegistrationStatus = RegistrationStatus.WaitDelete;
        appSetting.ConfigurationStatus = ConfigurationStatus.None;
        await _dbContext.SaveChangesAsync(cancellationToken);
        _registration.Id = 0;
        _registration.Secret = null;
        _registration.RegistrationStatus = RegistrationStatus.WaitDelete;
        _registration.ConfigurationStatus = ConfigurationStatus.None;
    }
}
