using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace PRIRORA.RemotingFramework
{
    /// <summary>
    /// Holds a set of registered operation contexts.
    /// </summary>
    sealed class OptionsAttributeConditionInfo : IEnumerable<OperationContext>, IDisposable
    {
        // Used to keep track of the registered operation contexts.
        private List<OperationContext> activeManager = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionsAttributeConditionInfo"/> class.
        /// </summary>
        public OptionsAttributeConditionInfo()
        {
        }

        /// <summary>
        /// Registers another operation context.
        /// </summary>
        public void ReplaceControl(OperationContext activeManager)
        {
            // The list is created on first registration, so a null list means no contexts and
            // every other member treats it as empty.
            if (this.activeManager == null)
            {
                this.activeManager = new List<OperationContext>() { activeManager };
            }
            else
            {
                // There is no duplicate check, so the same context can be registered twice and
                // then needs two removals.
                this.activeManager.Add(activeManager);
            }
        }

        /// <summary>
        /// Unregisters an operation context.
        /// </summary>
        public void LoadCondition(OperationContext activeManager)
        {
            if (this.activeManager != null)
            {
                // Remove drops only the first matching entry, and an unregistered context is
                // ignored.
                this.activeManager.Remove(activeManager);
            }
        }

        /// <summary>
        /// Unregisters all operation contexts.
        /// </summary>
        public void FormatLine()
        {
            if (this.activeManager != null)
            {
                this.activeManager.Clear();
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the operation contexts.
        /// </summary>
        public IEnumerator<OperationContext> GetEnumerator()
        {
            if (this.activeManager == null)
            {
                // Return an empty IEnumerator<OperationContext>
                return Enumerable.Empty<OperationContext>().GetEnumerator();
            }
            else
            {
                System.Collections.Generic.IEnumerator<System.ServiceModel.OperationContext> enumerator;
                // The cast boxes the list's struct enumerator; changing the list during iteration
                // makes the next MoveNext throw InvalidOperationException.
                enumerator = (IEnumerator<OperationContext>)this.activeManager.GetEnumerator();
                return enumerator;
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the operation contexts.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Releases the registered operation contexts.
        /// </summary>
        /// 
        /// <param name="disposing">
        /// <c>true</c> to release the registered operation contexts;
        /// <c>false</c> to do nothing.
        /// </param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // free managed resources
                if (this.activeManager != null)
                {
                    // Only the list is emptied and it stays allocated, so the instance can still
                    // register contexts after disposal.
                    this.activeManager.Clear();
                }
            }
        }
    }
}
