namespace Project
{
    /// <summary>
    /// Тип работы выполняемой аспектом.
    /// </summary>
    public enum AspectSerializer 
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
