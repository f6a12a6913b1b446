namespace PRIRORA.TalbeVik {
    using System;

    /// <summary>
    /// Объявляет интерфейс хранилища значения произвольного типа
    /// </summary>
        internal interface OutlineSettings {
        /// <summary>
        /// Returns the stored value as T. An implementation may throw when T does not match the
        /// stored type.
        /// </summary>
        T ConnectStream<T>();

        /// <summary>
        /// Получает тип хранимого значения
        /// </summary>
        /// <returns>Тип хранимого значения</returns>
        Type FormatAction();

        /// <summary>
        /// Получает строковое представление хранимого значения
        /// </summary>
        /// <returns>Строковое представление хранимого значения</returns>
        string ResolveCommand();
    }
}
