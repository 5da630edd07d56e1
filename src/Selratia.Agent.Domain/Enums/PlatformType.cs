namespace Selratia.Agent.Domain.Enums
{
    /// <summary>
    /// Starts at 1. Windows keeps 1 and the three Linux families follow.
    /// </summary>
    public enum PlatformType
    {
        /// <summary>
        /// Windows
        /// </summary>
        Windows = 1,

        /// <summary>
        /// Linux Debian
        /// </summary>
        Linux_Deb = 2,

        /// <summary>
        /// Linux Red Hat
        /// </summary>
        Linux_Rpm = 3,

        /// <summary>
        /// Linux Alt
        /// </summary>
        Linux_Alt = 4

    }
}
