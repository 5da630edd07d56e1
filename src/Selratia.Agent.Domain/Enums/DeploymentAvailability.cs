namespace Selratia.Agent.Domain.Enums
{
    /// <summary>
    /// Mandatory is 0 and is the default.
    /// </summary>
    public enum DeploymentAvailability
    {
        /// <summary>
        /// Обязательный
        /// </summary>
        Mandatory ,

        /// <summary>
        /// Доступный
        /// </summary>
        Available
        
    }
}
