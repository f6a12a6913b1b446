using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.RemotingFramework
{
    /// <summary>
    /// Holds the WCF OperationContext instances that belong to one scope.
    /// </summary>
    internal sealed class ActionScopeOutlineAttribute : IEnumerable<System.ServiceModel.OperationContext>, IDisposable
    {
        /// <summary>
        /// Collected OperationContext instances; created on first add.
        /// </summary>
        private List<System.ServiceModel.OperationContext> lockCache;

        public ActionScopeOutlineAttribute ()
        {
        }

        /// <summary>
        /// Adds an OperationContext.
        /// </summary>
        /// <param name="operationContext">The context to add.</param>
        public void ShowNetwork(System.ServiceModel.OperationContext operationContext)
        {
            PriroraAssert.Assert(operationContext != null, "operationContext is null");

            // A null list means nothing was ever added, and every member treats it as empty.
            if (lockCache == null)
            {
                lockCache = new List<System.ServiceModel.OperationContext> {operationContext};
            }
            else
            {
                lockCache.Add(operationContext);
            }
        }

        /// <summary>
        /// Removes an OperationContext.
        /// </summary>
        /// <param name="operationContext">The context to remove.</param>
        public void AttachWindow(System.ServiceModel.OperationContext operationContext)
        {
            PriroraAssert.Assert(operationContext != null, "operationContext is null");

            if (lockCache != null)
            {
                // Adding does not check for duplicates, so this removes only the first equal
                // entry. Removing a context that is not held does nothing.
                lockCache.Remove(operationContext);
            }
        }

        /// <summary>
        /// Removes all OperationContext instances.
        /// </summary>
        public void CopyBuilder()
        {
            if (lockCache != null)
            {
                lockCache.Clear();
            }
        }

        /// <summary>
        /// Enumerates the collected OperationContext instances.
        /// </summary>
        /// <returns>An enumerator over the OperationContext instances.</returns>
        public IEnumerator<System.ServiceModel.OperationContext> GetEnumerator()
        {
            // A list enumerator throws InvalidOperationException if contexts are added, removed or
            // cleared while a loop over it is still running. Before the first add, loops simply
            // see no items.
            var result = lockCache == null
                ? Enumerable.Empty<System.ServiceModel.OperationContext>().GetEnumerator()
                : lockCache.GetEnumerator();
            return result;
        }

        /// <summary>
        /// Enumerates the collected OperationContext instances.
        /// </summary>
        /// <returns>An enumerator over the OperationContext instances.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            RegisterTreeNode(true);
        }

        private void RegisterTreeNode(bool disposing)
        {
            if (disposing)
            {
                // Clearing keeps the list, so the instance can still take new contexts after
                // Dispose, and calling Dispose again causes no error.
                lockCache?.Clear();
            }
        }
    }
}
