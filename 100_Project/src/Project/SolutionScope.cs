namespace Project
{
    /// <summary>
    /// Возможные состояния контроллера. 
    /// </summary>
    public enum SolutionScope
    {
        /// <summary>
        /// Очередь задач заполнена, задачи еще не выполняются.
        /// </summary>
        Ready,
        /// <summary>
        /// Задачи выполняются.
        /// </summary>
        Running
    }
}
