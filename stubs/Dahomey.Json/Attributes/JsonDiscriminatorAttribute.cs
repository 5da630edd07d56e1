// Stand-in for the Dahomey.Json package (not served by NuGet).
namespace Dahomey.Json.Attributes
{
    /// <summary>
    /// The value written in the discriminator member for the marked type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class JsonDiscriminatorAttribute(object discriminator) : Attribute
    {
        public object Discriminator { get; } = discriminator;
    }
}
