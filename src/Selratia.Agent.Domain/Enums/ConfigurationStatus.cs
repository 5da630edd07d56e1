namespace Selratia.Agent.Domain.Enums
{
    /// <summary>
    /// Статус конфигурации агента
    /// </summary>
    public enum ConfigurationStatus
    {
        /// <summary>
        /// 0 is the value a new AppSetting starts with.
        /// </summary>
        None = 0,
        
        InProgress = 1,

        Success = 2,

        Failed = 3,
    }
}
