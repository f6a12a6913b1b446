using PRIRORA.NetworkTypes;

namespace UIFramework.Assignment
{
    /// <summary>
    /// Интерактивный узел дерева заготовок элементов интерфейса
    /// </summary>
    internal class ActivatorTreePartitionOptions : ProcessQueuePartitionOptions
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="controlId">Идентификатор элемента управления</param>
        /// <param name="functionId">Идентификатор функции</param>
        public ActivatorTreePartitionOptions(ControlId controlId, NetworkFunctionId functionId = null)
        {
            // Only the control identifier is required by the signature; a null function identifier
            // means the entry has no core function and is replaced by the no-function identifier
            // when groups are built.
            this.controlId = controlId;
            this.functionId = functionId;
        }
        /// <summary>
        /// Идентификатор управляющего вызова от элемента управления (null, если 
        /// элемент управления не используется)
        /// </summary>
        private readonly ControlId controlId;
        /// <summary>
        /// Идентификатор управляющего вызова от элемента управления (null, если 
        /// элемент управления не используется)
        /// </summary>
        public ControlId ControlId { get { return controlId; } }
        /// <summary>
        /// Идентификатор функции ядра (null, если функция не используется)
        /// </summary>
        private readonly NetworkFunctionId functionId;
        /// <summary>
        /// Идентификатор функции ядра (null, если функция не используется)
        /// </summary>
        public NetworkFunctionId FunctionId { get { return functionId; } }
    }
}
