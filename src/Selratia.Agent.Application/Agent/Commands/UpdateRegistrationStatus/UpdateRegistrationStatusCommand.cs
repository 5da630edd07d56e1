/*
 * Changes the agent's registration status in two places and in a fixed order. The stored
 * AppSetting row is updated first, and then the in-process IRegistration. The running process
 * therefore sees a new status only after it has been saved, and a failed save leaves both copies
 * unchanged.
 */
using Ardalis.GuardClauses;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace Selratia.Agent.Application.Agent.Commands.UpdateRegistrationStatus;

public record UpdateRegistrationStatusCommand : IRequest
{
    public RegistrationStatus Status { get; init; }
}

/// <summary>
/// Stores the status and makes the running process see it too.
/// </summary>
public class UpdateRegistrationStatusCommandHandler(IAgentDbContext dbContext, IRegistration registration)
    : IRequestHandler<UpdateRegistrationStatusCommand>
{
    private readonly IAgentDbContext _dbContext = Guard.Against.Null(dbContext);
    private readonly IRegistration _registration = Guard.Against.Null(registration);

    public async Task Handle(UpdateRegistrationStatusCommand request, CancellationToken cancellationToken)
    {
        // FirstAsync throws when the table is empty, so the single settings row must already exist
        // before this command is sent.
        var appSetting = await _dbContext.AppSettings.FirstAsync(cancellationToken);
        appSetting.RegistrationStatus = request.Status;
        await _dbContext.SaveChangesAsync(cancellationToken);
        _registration.RegistrationStatus = request.Status;
    }
}
