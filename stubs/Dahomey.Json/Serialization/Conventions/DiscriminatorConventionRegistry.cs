// Stand-in for the Dahomey.Json package (not served by NuGet).
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Dahomey.Json.Attributes;

namespace Dahomey.Json.Serialization.Conventions
{
    public interface IDiscriminatorConvention
    {
        string MemberName { get; }

        bool TryRegisterType(Type type);

        Type? GetActualType(JsonNode discriminator);
    }

    public class DiscriminatorConventionRegistry
    {
        /// <summary>
        /// The list starts empty here, while Dahomey.Json's registry starts with a default
        /// convention, so RegisterType throws JsonException until a convention is registered.
        /// </summary>
        private readonly List<IDiscriminatorConvention> _conventions = new();
        private readonly List<Type> _types = new();

        internal IReadOnlyList<IDiscriminatorConvention> Conventions => _conventions;

        public void ClearConventions() => _conventions.Clear();

        public void RegisterConvention(IDiscriminatorConvention convention) => _conventions.Add(convention);

        /// <summary>
        /// The type is known to the first convention that accepts it.
        /// </summary>
        public void RegisterType<T>() where T : class
        {
            if (!_conventions.Any(c => c.TryRegisterType(typeof(T))))
            {
                throw new JsonException($"Тип {typeof(T).Name} не подходит ни одному соглашению дискриминатора.");
            }
            _types.Add(typeof(T));
        }

        internal bool HasSubtypes(Type type) => _types.Any(t => t != type && type.IsAssignableFrom(t));
    }

    /// <summary>
    /// Takes the discriminator of each type from its JsonDiscriminator attribute.
    /// </summary>
    public class DefaultDiscriminatorConvention<T>(JsonSerializerOptions options, string memberName) : IDiscriminatorConvention
        where T : notnull
    {
        private readonly Dictionary<T, Type> _types = new();

        public string MemberName { get; } = memberName;

        public bool TryRegisterType(Type type)
        {
            if (type.GetCustomAttribute<JsonDiscriminatorAttribute>()?.Discriminator is not T discriminator)
            {
                return false;
            }
            _types[discriminator] = type;
            return true;
        }

        public Type? GetActualType(JsonNode discriminator)
            => _types.GetValueOrDefault(discriminator.Deserialize<T>(options)!);
    }
}
