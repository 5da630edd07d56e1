/*
 * Loads the agent's registration at host startup. InitializeRegistration opens a DI scope and
 * resolves RegistrationInitializer, which sends GetRegistrationQuery through MediatR and copies
 * the agent id, secret and both statuses onto the injected IRegistration. Failures are logged and
 * rethrown, so they reach the caller of InitializeRegistration.
 */
using Selratia.Agent.Application.Agent.Queries.GetRegistration;
using Selratia.Agent.Application.Common.Interfaces;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Selratia.Agent.Infrastructure.Registration;

public static class InitializerExtensions
{
    public static async Task InitializeRegistration(this IHost host)
    {
        // The scope lets scoped dependencies of the initializer be resolved and disposes them when
        // the block ends.
        using (var scope = host.Services.CreateScope())
        {
            var initializer = scope.ServiceProvider.GetRequiredService<RegistrationInitializer>();
            await initializer.InitializeAsync();
        }
    }
}

public class RegistrationInitializer
{
    private readonly ILogger<RegistrationInitializer> _logger;
    private readonly ISender _mediator;
    private readonly IRegistration _registration;

    public RegistrationInitializer(ILogger<RegistrationInitializer> logger, ISender mediator, IRegistration registration)
    {
        _logger = logger;
        _mediator = mediator;
        _registration = registration;
    }

    public async Task InitializeAsync()
    {
        try
        {
            var result = await _mediator.Send(new GetRegistrationQuery());

            // The assignments happen only after the query succeeds, so a failed query leaves the
            // registration's previous values untouched.
            _registration.Id = result.AgentId;
            _registration.Secret = result.AgentSecret;
            _registration.RegistrationStatus = result.RegistrationStatus;
            _registration.ConfigurationStatus = result.ConfigurationStatus;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while initializing the registration.");
            // A bare throw keeps the original stack trace after logging.
            throw;
        }
    }
}
