// Plain stand-in for the management server, which is not rebuilt here: the scenario it answers from.
using System.Collections.Concurrent;
using System.Text.Json;
using Google.Protobuf;
using Grpc.Core;

namespace Selratia.Agent.StandIn;

/// <summary>
/// The scenario file. Each reply section holds the JSON form of the server's reply message;
/// "$FILES" anywhere in it stands for the scenario's files folder.
/// </summary>
public class Scenario
{
    private readonly JsonElement _root;

    public Scenario(string path)
    {
        var json = System.IO.File.ReadAllText(path);
        var folder = JsonDocument.Parse(json).RootElement.GetProperty("filesFolder").GetString()!;
        FilesFolder = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path))!, folder));
        _root = JsonDocument.Parse(json.Replace("$FILES", FilesFolder)).RootElement;
    }

    public string FilesFolder { get; }

    public JsonElement this[string name] => _root.GetProperty(name);

    /// <summary>
    /// The reply of a section, or of the entry of that section under key; NotFound when missing.
    /// </summary>
    public T Reply<T>(string section, object? key = null) where T : IMessage<T>, new()
    {
        var element = _root.GetProperty(section);
        if (key is not null && !element.TryGetProperty(key.ToString()!, out element))
        {
            throw new RpcException(new Status(StatusCode.NotFound, $"В сценарии нет {section}/{key}."));
        }
        return JsonParser.Default.Parse<T>(element.GetRawText());
    }

    public byte[] File(string name) => System.IO.File.ReadAllBytes(Path.Combine(FilesFolder, name));
}

/// <summary>
/// The agents this server knows, pending or accepted. A secret follows from the id, so agents stay
/// known when the stand-in restarts; ids the scenario lists as deleted are refused.
/// </summary>
public class Agents(Scenario scenario)
{
    private readonly ConcurrentDictionary<int, int> _pendingPolls = new();
    private int _nextId = scenario["agents"].GetProperty("firstId").GetInt32();

    private JsonElement Settings => scenario["agents"];

    public static string SecretOf(int id) => $"secret-{id * 7919 % 100003}";

    public (int Id, string Secret, bool Accepted) Register()
    {
        var id = Interlocked.Increment(ref _nextId) - 1;
        var accepted = Settings.GetProperty("acceptAtOnce").GetBoolean();
        if (!accepted)
        {
            _pendingPolls[id] = Settings.GetProperty("pollsBeforeAccept").GetInt32();
        }
        return (id, SecretOf(id), accepted);
    }

    /// <summary>
    /// One more question about a pending registration; true once it has been asked enough.
    /// </summary>
    public bool Poll(int id)
    {
        if (!_pendingPolls.TryGetValue(id, out var left))
        {
            return true;
        }
        if (left > 0)
        {
            _pendingPolls[id] = left - 1;
            return false;
        }
        return _pendingPolls.TryRemove(id, out _);
    }

    public bool IsKnown(string? id, string? secret)
        => int.TryParse(id, out var agentId)
           && secret == SecretOf(agentId)
           && Settings.GetProperty("deletedIds").EnumerateArray().All(d => d.GetInt32() != agentId);
}
