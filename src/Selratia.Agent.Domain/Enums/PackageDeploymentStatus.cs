namespace Selratia.Agent.Domain.Enums
{
    /// <summary>
    /// Статус установки или удаление приложения
    /// </summary>
    public enum PackageDeploymentStatus
    {
        /// <summary>
        /// Stored and exchanged numbers are fixed. Keep them when adding members.
        /// </summary>
        Success = 1,

        Fail = 2,

        AlreadyInstalled = 3,

        NotFound = 4,
    }
}
