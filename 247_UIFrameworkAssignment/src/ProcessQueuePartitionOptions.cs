/*
 * Base tree node with no children; ComponentDesignerPartitionOptions overrides DisposeFunction to
 * return the nodes added to it.
 */
using System.Collections.Generic;

namespace UIFramework.Assignment
{
    internal abstract class ProcessQueuePartitionOptions
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        protected ProcessQueuePartitionOptions()
        {
        }
        /// <summary>
        /// Возвращает список дочерних узлов
        /// </summary>
        public virtual IEnumerable<ProcessQueuePartitionOptions> DisposeFunction
        {
            get 
            { 
                // Gives an empty, non-null sequence, so leaf nodes iterate without a null check.
                yield break;
            }
        }
    }
}
