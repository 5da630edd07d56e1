namespace Selratia.Agent.Domain.Enums
{
    /// <summary>
    /// Статус обнаружения приложения
    /// </summary>
    public enum PackageDetectionStatus
    {
        /// <summary>
        /// Установлено
        /// </summary>
        Installed,

        /// <summary>
        /// Не установлено
        /// </summary>
        NotInstalled,

        /// <summary>
        /// Ошибка проверки
        /// </summary>
        Failed
    }
}
