namespace Project
{
    /// <summary>
    /// Возможные состояния контроллера. 
    /// </summary>
    public enum SelectionInfo
    {   
        /// <summary>
        /// Задачи выполняются.
        /// </summary>
        Running,
        /// <summary>
        /// Задачи не выполняются и очередь и список работы пусты.
        /// </summary>
        Idle,
        /// <summary>
        /// Ожидаем остановки выполнения задач.
        /// </summary>
        Stopping,
        /// <summary>
        /// Очередь задач заполнена, задачи еще не выполняются.
        /// </summary>
        Ready,
    }
}
