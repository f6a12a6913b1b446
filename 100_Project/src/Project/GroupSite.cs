namespace Project
{
    /// <summary>
    /// Интерфейс управляющий задачей.
    /// </summary>
    public enum GroupSite
    {
        /// <summary>
        /// Команда запуска задачи на выполнение.
        /// </summary>
        Start,
        /// <summary>
        /// Команда отмены задачи.
        /// </summary>
        Cancel,
        /// <summary>
        /// Beyond Start and Cancel, these commands carry no description.
        /// </summary>
        Pause,
        Resume,
    }
}
