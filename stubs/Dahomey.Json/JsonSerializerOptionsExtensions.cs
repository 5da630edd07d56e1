// Stand-in for the Dahomey.Json package (not served by NuGet): only what DetectionMethodFactory calls.
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Nodes;
using Dahomey.Json.Serialization.Conventions;

namespace Dahomey.Json
{
    public static class JsonSerializerOptionsExtensions
    {
        private static readonly ConditionalWeakTable<JsonSerializerOptions, DiscriminatorConventionRegistry> Registries = new();

        /// <summary>
        /// Adds the converter that reads types registered in the discriminator registry.
        /// </summary>
        public static JsonSerializerOptions SetupExtensions(this JsonSerializerOptions options)
        {
            // This stub adds only the discriminator converter, whereas Dahomey.Json's
            // SetupExtensions also registers its own converters for ordinary objects, collections
            // and other types.
            options.Converters.Add(new DiscriminatorConverterFactory(options.GetDiscriminatorConventionRegistry()));
            return options;
        }

        public static DiscriminatorConventionRegistry GetDiscriminatorConventionRegistry(this JsonSerializerOptions options)
            => Registries.GetValue(options, _ => new DiscriminatorConventionRegistry());
    }

    /// <summary>
    /// Reads a base type whose registered subtypes are told apart by the discriminator member.
    /// </summary>
    internal class DiscriminatorConverterFactory(DiscriminatorConventionRegistry registry) : JsonConverterFactory
    {
        public override bool CanConvert(Type typeToConvert) => registry.HasSubtypes(typeToConvert);

        public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
            => (JsonConverter)Activator.CreateInstance(typeof(DiscriminatorConverter<>).MakeGenericType(typeToConvert), registry)!;
    }

    /// <summary>
    /// Writing throws NotSupportedException in this stub, whereas Dahomey.Json also serializes
    /// these types, writing their discriminator member.
    /// </summary>
    internal class DiscriminatorConverter<T>(DiscriminatorConventionRegistry registry) : JsonConverter<T>
    {
        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var node = JsonNode.Parse(ref reader) as JsonObject
                ?? throw new JsonException($"Ожидался объект JSON для {typeToConvert.Name}.");
            var comparison = options.PropertyNameCaseInsensitive ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            foreach (var convention in registry.Conventions)
            {
                var member = node.FirstOrDefault(p => string.Equals(p.Key, convention.MemberName, comparison));
                if (member.Value is null)
                {
                    continue;
                }
                var type = convention.GetActualType(member.Value);
                if (type is null || !typeToConvert.IsAssignableFrom(type))
                {
                    throw new JsonException($"Неизвестный дискриминатор '{member.Value.ToJsonString()}' для {typeToConvert.Name}.");
                }
                return (T)node.Deserialize(type, options)!;
            }
            throw new JsonException($"Не найден дискриминатор для {typeToConvert.Name}.");
        }

        /// <summary>
        /// The agent only reads detection methods.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
            => throw new NotSupportedException();
    }
}
