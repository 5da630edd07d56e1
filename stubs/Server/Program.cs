// Plain stand-in for the management server, which is not rebuilt here. It answers the agent from a
// scenario file: the server API over HTTP/2 on one loopback port; the hub "agent", the
// distribution point's files, the vault and the hub push endpoint over HTTP/1.1 on a second one.
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.FileProviders;
using Selratia.Agent.StandIn;
using Selratia.SignalR.Common.Constants;

if (args.Length < 1)
{
    Console.Error.WriteLine("usage: Server <scenario.json>");
    return 2;
}

var scenario = new Scenario(args[0]);
var builder = WebApplication.CreateBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.Listen(IPAddress.Loopback, scenario["grpcPort"].GetInt32(), l => l.Protocols = HttpProtocols.Http2);
    kestrel.Listen(IPAddress.Loopback, scenario["httpPort"].GetInt32(), l => l.Protocols = HttpProtocols.Http1);
});
builder.Services.AddSingleton(scenario);
builder.Services.AddSingleton<Agents>();
builder.Services.AddSingleton<CallPrinter>();
builder.Services.AddGrpc(o => o.Interceptors.Add<CallPrinter>());
builder.Services.AddSignalR();

var app = builder.Build();
app.Use(async (context, next) =>
{
    if (context.Request.Path.StartsWithSegments("/software"))
    {
        Console.WriteLine($"{DateTime.Now:HH:mm:ss} http {context.Request.Method} {context.Request.Path}");
    }
    await next();
});
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(Path.Combine(scenario.FilesFolder, "software")),
    RequestPath = "/software",
    ServeUnknownFileTypes = true
});

app.MapGrpcService<AgentApi>();
app.MapGrpcService<DeploymentApi>();
app.MapGrpcService<PackageApi>();
app.MapGrpcService<PlatformApi>();
app.MapGrpcService<InventoryApi>();
app.MapGrpcService<MaintenanceWindowApi>();
app.MapGrpcService<OsDeploymentApi>();
app.MapGrpcService<RemediationApi>();
app.MapHub<AgentHub>("/" + Names.AgentHubName);

// The vault: the key gives a token, the token gives the credentials the scenario lists for the key.
app.MapPost("/vault/auth", (JsonElement body) =>
{
    var key = body.GetProperty("key").GetString()!;
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} vault: вход по ключу '{key}'");
    return scenario["vault"].TryGetProperty(key, out _) ? Results.Ok(new { token = $"token-{key}" }) : Results.Unauthorized();
});
app.MapGet("/vault/credentials", (HttpRequest request) =>
{
    var key = request.Headers.Authorization.ToString().Replace("Bearer token-", "");
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} vault: выдача учетных данных ключа '{key}'");
    return scenario["vault"].TryGetProperty(key, out var credentials) ? Results.Json(credentials) : Results.Unauthorized();
});

// How a person makes the server push a command: POST /hub/{method}[?result=true] with the JSON
// argument as the body. With result=true every agent is asked in turn and its answer printed.
app.MapPost("/hub/{method}", async (string method, bool? result, HttpRequest request, IHubContext<AgentHub> hub) =>
{
    var body = await new StreamReader(request.Body).ReadToEndAsync();
    object[] arguments = string.IsNullOrWhiteSpace(body) ? [] : [JsonDocument.Parse(body).RootElement];
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} hub: отправка '{method}' {body} агентам: {string.Join(", ", AgentHub.Connections.Values)}");
    if (result != true)
    {
        await hub.Clients.All.SendCoreAsync(method, arguments);
        return Results.Ok();
    }
    var answers = new Dictionary<string, JsonElement>();
    foreach (var (connection, agent) in AgentHub.Connections)
    {
        answers[agent] = await hub.Clients.Client(connection).InvokeCoreAsync<JsonElement>(method, arguments, default);
        Console.WriteLine($"{DateTime.Now:HH:mm:ss} hub: ответ агента {agent} на '{method}': {answers[agent]}");
    }
    return Results.Json(answers);
});

Console.WriteLine($"Сервер-заглушка: gRPC http://127.0.0.1:{scenario["grpcPort"]}, hub и файлы http://127.0.0.1:{scenario["httpPort"]}, сценарий {Path.GetFullPath(args[0])}");
await app.RunAsync();
return 0;
