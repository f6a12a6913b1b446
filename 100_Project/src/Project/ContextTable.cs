namespace Project
{
    /// <summary>
    /// Интерфейс управляющий задачей.
    /// </summary>
    public interface ContextTable
    {
        /// <summary>
        /// Команда запуска задачи на выполнение.
        /// </summary>
        event System.EventHandler StartRequested;
        /// <summary>
        /// Команда отмены задачи.
        /// </summary>
        event System.EventHandler CancelRequested;
        /// <summary>
        /// Получить тип работы выполняемой аспектом.
        /// </summary>
        AspectSerializer ClearPlugin { get; set; }

        /// <summary>
        /// Метод запуска задачи на выполнение.
        /// </summary>
        void SortVector(System.EventArgs e);
    }
}
