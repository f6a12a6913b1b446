using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace UIFramework.Assignment
{
    /// <summary>
    /// Класс элемента дерева заготовок элементов интерфейса
    /// </summary>
    internal class ComponentDesignerPartitionOptions : ProcessQueuePartitionOptions
    {
        /// <summary>
        /// Дочерние узлы
        /// </summary>
        private List<ProcessQueuePartitionOptions> children = null;
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="controlGroupId">Идентификатор группы элементов управления</param>
        /// <param name="functionGroupId">Идентификатор группы функций</param>
        public ComponentDesignerPartitionOptions(ControlGroupId controlGroupId, FunctionGroupId functionGroupId = null)
        {
            // Only the control group identifier is required by the signature; the function group
            // identifier may stay null and is passed on as is when the function group is built.
            this.controlGroupId = controlGroupId;
            this.functionGroupId = functionGroupId;
        }

        /// <summary>
        /// Идентификатор группы элементов управления, сгенерированной этим узлом
        /// </summary>
        private readonly ControlGroupId controlGroupId;

        /// <summary>
        /// Идентификатор группы элементов управления, сгенерированной этим узлом
        /// </summary>
        public ControlGroupId ControlGroupId { get { return controlGroupId; } }
        
        /// <summary>
        /// Идентификатор группы функций ядра, сгенерированной этим узлом
        /// </summary>
        private readonly FunctionGroupId functionGroupId;
        
        /// <summary>
        /// Идентификатор группы функций ядра, сгенерированной этим узлом
        /// </summary>
        public FunctionGroupId FunctionGroupId { get { return functionGroupId; } }
        /// <summary>
        /// Добавление узла в список дочерних узлов
        /// </summary>
        /// <param name="node">Узел, который надо добавить к списку дочерних узлов</param>
        public void ConnectNode(ProcessQueuePartitionOptions node)
        {
            // The child list is created on the first connect only, so leaf-less group nodes hold
            // no list.
            if (this.children == null)
            {
                this.children = new List<ProcessQueuePartitionOptions>();
            }
            // Children keep insertion order and duplicates are not filtered; the same node
            // connected twice is emitted twice.
            this.children.Add(node);
        }
        /// <summary>
        /// Возвращает список дочерних узлов
        /// </summary>
        public override IEnumerable<ProcessQueuePartitionOptions> DisposeFunction => 
            children??Enumerable.Empty<ProcessQueuePartitionOptions>();
    }
}
