namespace PRIRORA.TalbeVik {
    using System;

    /// <summary>
    /// Хранит значение произвольного типа
    /// </summary>
    internal class XmlFileManager<T> : OutlineSettings {
        /// <summary>
        /// Хранимое значение
        /// </summary>
        private readonly T value;

        /// <summary>
        /// Инициализирует новый экземпляр
        /// </summary>
        public XmlFileManager(T value) {
            this.value = value;
        }

        /// <summary>
        /// Succeeds only when TResult is exactly T, because the generic class is invariant. Asking
        /// for a base type or interface of T still throws InvalidCastException.
        /// </summary>
        public TResult ConnectStream<TResult>() {
            XmlFileManager<TResult> t = this as XmlFileManager<TResult>;
            if (t != null)
                return t.value;
            else
                throw new InvalidCastException(String.Format("Cannot cast from type {0} to {1}", typeof(T), typeof(TResult)));
        }

        /// <summary>
        /// Получает тип хранимого значения
        /// </summary>
        /// <returns>Тип хранимого значения</returns>
        public Type FormatAction() {
            // Returns the runtime type of the value, which can be more derived than T. A null
            // value throws NullReferenceException here.
            return value.GetType();
        }

        /// <summary>
        /// Получает строковое представление хранимого значения
        /// </summary>
        /// <returns>Строковое представление хранимого значения</returns>
        public string ResolveCommand() {
            // A null stored value throws NullReferenceException rather than returning an empty
            // string.
            return value.ToString();
        }
    }
}
