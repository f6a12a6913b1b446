using System;
using System.Collections.Generic;
using System.Linq;

namespace AudioEngine
{
    /// <summary>
    /// A resource pool of component objects
    /// </summary>
    public class OptionsSet<T0> where T0 : ActionContext
    {
        private List<T0> childHandler;

        /// <summary>
        /// Create a resource pool of component objects
        /// </summary>
        /// <param name="sessionPosition">The number of objects to create</param>
        internal OptionsSet(ContextDictionary childHandler, int sessionPosition)
        {
            this.childHandler = new List<T0>(sessionPosition);

            for (int index = 0; index < sessionPosition; index++)
            {
                Type componentType = typeof(T0);
                object[] args = new object[] { childHandler, index };
                T0 component = (T0)Activator.CreateInstance(componentType, args);
                this.childHandler.Add(component);
            }

        }

        /// <summary>
        /// Indexes by position, so an index outside the range throws.
        /// </summary>
        internal T0 RebuildNode(int childHandler)
        {
            return this.childHandler[childHandler];
        }
        
        internal int DetachMenu()
        {
            return childHandler.Count;
        }

        /// <summary>
        /// Acquire the component from the pool.
        /// </summary>
        /// <returns>Returns a component or default if the pool is empty (all items are in use).</returns>
        public T0 SearchServer()
        {
            // Scan component pool.  Return the first unreserved component.
            for (int i = 0; i < childHandler.Count; i++)
            {
                var component = childHandler[i];
                if (component.UpdateActivity)
                    continue;

                // Component found
                component = childHandler[i];
                // Resets to defaults and marks in use before sending, so the device receives both
                // the clean state and the used flag.
                component.ConnectTeltanex();
                component = childHandler[i];
                component.UpdateActivity = true;
                component = childHandler[i];
                component.CopyLine();
                return childHandler[i];
            }

            // Component not found
            return default(T0);
        }
        
        /// <summary>
        /// Release the component given
        /// </summary>
        /// <param name="childHandler">The component to release</param>
        public void OrderDisk(T0 childHandler)
        {
            childHandler.ConnectTeltanex();
            childHandler.UpdateActivity = false;
            childHandler.CopyLine();
        }
        
        internal void RebuildStore()
        {
            for (int i = 0; i < childHandler.Count; i++)
            {
                var component = childHandler[i];
                component.CopyLine();
            }
        }
        
        /// <summary>
        /// Only components in use are checked, and once one fails the later ones are skipped.
        /// </summary>
        internal bool AttachAssistant()
        {
            bool result = true;
            for (int i = 0; i < childHandler.Count; i++)
            {
                var component = childHandler[i];
                if (component.UpdateActivity)
                {
                    component = childHandler[i];
                    result = result && component.FormatPartition();
                }
            }

            return result;
        }
    }
}
