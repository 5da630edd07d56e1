// Plain stand-in for the management server, which is not rebuilt here: the agents' SignalR hub.
using System.Collections.Concurrent;
using Microsoft.AspNetCore.SignalR;
using Selratia.SignalR.Common.Constants;

namespace Selratia.Agent.StandIn;

/// <summary>
/// Known agents connect with their id and secret; the distribution point's scripts come from the
/// scenario.
/// </summary>
public class AgentHub(Scenario scenario, Agents agents) : Hub
{
    public static readonly ConcurrentDictionary<string, string> Connections = new();

    public override Task OnConnectedAsync()
    {
        var headers = Context.GetHttpContext()!.Request.Headers;
        string? id = headers[Names.AgentIdName], secret = headers[Names.AgentSecretName];
        if (!agents.IsKnown(id, secret))
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} hub: отказано агенту {id}");
            Context.Abort();
            return Task.CompletedTask;
        }
        Connections[Context.ConnectionId] = id!;
        Console.WriteLine($"{DateTime.Now:HH:mm:ss} hub: агент {id} подключен ({Context.ConnectionId})");
        return Task.CompletedTask;
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        if (Connections.TryRemove(Context.ConnectionId, out var id))
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} hub: агент {id} отключен");
        }
        return Task.CompletedTask;
    }

    public byte[] GetInstallScript() => Script("install");

    public byte[] GetMountScript() => Script("mount");

    public byte[] GetUninstallScript() => Script("uninstall");

    private byte[] Script(string kind)
    {
        Console.WriteLine($"{DateTime.Now:HH:mm:ss} hub: агент {Connections.GetValueOrDefault(Context.ConnectionId)} получает скрипт '{kind}' точки распространения");
        return scenario.File(scenario["distributionPointScripts"].GetProperty(kind).GetString()!);
    }
}
