namespace Project
{
	/// <summary>
	/// Состояние задачи.
	/// </summary>
	public enum ActionConverter
	{
        /// <summary>
        /// Задача только создалась.
        /// </summary>
        Created, 
        /// <summary>
        /// Задача поставлена в очередь.
        /// </summary>
        Queued, 
        /// <summary>
        /// Задача выполняется.
        /// </summary>
        Running, 
        /// <summary>
        /// Задача выполнена успешно.
        /// </summary>
        Succeeded,
        /// <summary>
        /// Задача завершилась с ошибкой.
        /// </summary>
        Failed
    }
}
