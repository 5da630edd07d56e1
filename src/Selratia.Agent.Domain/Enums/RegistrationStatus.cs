namespace Selratia.Agent.Domain.Enums
{
    /// <summary>
    /// Статус регистрации на сервере
    /// </summary>
    public enum RegistrationStatus
    {
        /// <summary>
        /// 0 means no registration attempt is recorded yet. It is also the default for a new
        /// AppSetting.
        /// </summary>
        None = 0,
        
        /// <summary>
        /// Принят
        /// </summary>
        Accepted = 1,

        /// <summary>
        /// На рассмотрении
        /// </summary>
        Pending = 2,

        /// <summary>
        /// Отклонен
        /// </summary>
        Rejected = 3,

        /// <summary>
        /// Не найден на сервере
        /// </summary>
        NotFound = 4,

        /// <summary>
        /// Ожидает удаления
        /// </summary>
        WaitDelete = 5,
    }
}
