namespace Project
{
    /// <summary>
    /// Аргумент при сообщении о завершении процесса.
    /// </summary>
    public enum SelectionEventArgs
    {
        /// <summary>
        /// Произошла ошибка при вычислении.
        /// </summary>
        Error,
        /// <summary>
        /// Результат вычислений получен и выведен на экран.
        /// </summary>
        Success,
    }
}
