using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Selratia.Agent.Application.Common.Interfaces;

namespace Selratia.Agent.Infrastructure.Services;

/// <summary>
/// Writes results as JSON for the server's logs, enums by name and Cyrillic unescaped.
/// </summary>
public class JsonLogSerializer : ILogSerializer
{
    private static readonly JsonSerializerOptions Options = new()
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        Converters = { new JsonStringEnumConverter() }
    };

    public string Serialize(object obj) => JsonSerializer.Serialize(obj, Options);
}
