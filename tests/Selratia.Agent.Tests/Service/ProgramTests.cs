/*
 * Runs the service program's real entry point, found through GrpcServer's assembly, and checks its
 * exit codes: -1 for a malformed command line and -2 for a stored WaitDelete status.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Selratia.Agent.Application.Common.Interfaces;
using RegistrationStatus = Selratia.Agent.Domain.Enums.RegistrationStatus;
using Selratia.Agent.Service;

namespace Selratia.Agent.Tests.Service;

public class ProgramTests
{
    /// <summary>
    /// Task.Run keeps the blocking Invoke off the test thread; the argument array is passed as the
    /// entry point's single parameter.
    /// </summary>
    private static Task<int> Main(params string[] args)
        => Task.Run(() => (int)typeof(GrpcServer).Assembly.EntryPoint!.Invoke(null, [args])!);

    [Fact]
    public async Task AMalformedCommandLineExitsMinusOne()
    {
        Assert.Equal(-1, await Main("deploy-os", "--deployment-id", "x"));
    }

    [Fact]
    public async Task AComputerWaitingForDeletionExitsMinusTwo()
    {
        using var host = await TestHost.Start(new FakeServer(), new FakeCommandService());
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<IAgentDbContext>();
            (await db.AppSettings.SingleAsync()).RegistrationStatus = RegistrationStatus.WaitDelete;
            await db.SaveChangesAsync();
        }
        var connectionString = host.Services.GetRequiredService<IConfiguration>().GetConnectionString("SelratiaAgentDatabase");
        // The program reads its own configuration, so the test database is passed through the
        // environment, where the double underscore maps to the ConnectionStrings section key. The
        // variable is cleared afterwards so other tests do not see it.
        Environment.SetEnvironmentVariable("ConnectionStrings__SelratiaAgentDatabase", connectionString);
        try
        {
            Assert.Equal(-2, await Main("run"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("ConnectionStrings__SelratiaAgentDatabase", null);
        }
    }
}
