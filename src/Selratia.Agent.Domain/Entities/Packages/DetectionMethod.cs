/*
 * Reads a detection method from JSON into one of three subclasses, chosen by the string in its
 * detectionMethod property. Create builds fresh Dahomey-extended options with case-insensitive
 * names, then JsonSerializerOptionsApply puts in a single string discriminator convention and
 * registers the subclasses, whose JsonDiscriminator attributes give the accepted strings.
 */
using Ardalis.GuardClauses;
using Dahomey.Json;
using Dahomey.Json.Attributes;
using Dahomey.Json.Serialization.Conventions;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Selratia.Agent.Domain.Entities.Packages
{
    public abstract class DetectionMethod
    {
    }

    public static class DetectionMethodFactory
    {
        public static DetectionMethod Create(string jsonStr)
        {
            // A null argument throws ArgumentNullException here.
            Guard.Against.Null(jsonStr, nameof(jsonStr));

            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

            // Adds the Dahomey extensions before the discriminator registry is read from these
            // options.
            options.SetupExtensions();
            JsonSerializerOptionsApply(options);

            // Example: {"detectionMethod":"Registry","key":"K","value":"V"} becomes a
            // DetectionMethodRegistry with Key K and ValueName V.
            return JsonSerializer.Deserialize<DetectionMethod>(jsonStr, options);
        }

        public static void JsonSerializerOptionsApply(JsonSerializerOptions options)
        {
            var registry = options.GetDiscriminatorConventionRegistry();
            // Clearing first leaves this convention as the only one, so these options read the
            // discriminator from detectionMethod.
            registry.ClearConventions();
            registry.RegisterConvention(new DefaultDiscriminatorConvention<string>(options, "detectionMethod"));

            registry.RegisterType<DetectionMethodFileSystem>();
            registry.RegisterType<DetectionMethodRegistry>();
            registry.RegisterType<DetectionMethodRepository>();
        }

    }

    [JsonDiscriminator("Salt")]
    public class DetectionMethodRepository : DetectionMethod
    {
        /// <summary>
        /// Repository detection reads saltName and saltVersion from the JSON.
        /// </summary>
        [JsonPropertyName("saltName")]
        public string Name { get; set; }

        [JsonPropertyName("saltVersion")]
        public string Version { get; set; }
    }

    [JsonDiscriminator("FileSystem")]
    public class DetectionMethodFileSystem : DetectionMethod
    {
        public string Directory { get; set; }

        public string File { get; set; }
    }

    [JsonDiscriminator("Registry")]
    public class DetectionMethodRegistry : DetectionMethod
    {
        public string Key { get; set; }

        [JsonPropertyName("value")]
        public string ValueName { get; set; }
    }
}
