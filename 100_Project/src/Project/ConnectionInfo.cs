namespace Project
{
    /// <summary>
    /// Тип работы выполняемой аспектом.
    /// </summary>
    public enum ConnectionInfo
    {
        /// <summary>
        /// Упаковать.
        /// </summary>
        Zip,
        /// <summary>
        /// Распаковать.
        /// </summary>
        UnZip
    }
}
