using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

using PRIRORA.UtilsLib;

namespace PRIRORA.RemotingFramework
{
    /// <summary>
    /// A collection to temporarily store an arbitrary amount of <see cref="OperationContext" />
    /// </summary>
    internal sealed class OperationContextCollection : IEnumerable<OperationContext>, IDisposable
    {
        /// <summary>
        /// The list to temporarily store an arbitrary amount of <see cref="OperationContext" />
        /// </summary>
        private List<OperationContext> operationContextList;

        /// <summary>
        /// Initializes a new instance of the <see cref="OperationContextCollection" /> class.
        /// </summary>
        public OperationContextCollection()
        {
        }

        /// <summary>
        /// Add a <see cref="OperationContext" />
        /// </summary>
        public void AddOperationContext(OperationContext operationContext)
        {
            PriroraAssert.Assert(operationContext != null, "operationContext is null");

            if (operationContextList == null)
            {
                // The list is created lazily, so an empty collection allocates nothing until the
                // first add.
                operationContextList = new List<OperationContext> { operationContext };
            }
            else
            {
                operationContextList.Add(operationContext);
            }
        }

        /// <summary>
        ///  Remove a <see cref="OperationContext" />
        /// </summary>
        public void RemoveOperationContext(OperationContext operationContext)
        {
            PriroraAssert.Assert(operationContext != null, "operationContext is null");

            if (operationContextList != null)
            {
                // List.Remove drops only the first equal entry, so duplicates need one call each.
                operationContextList.Remove(operationContext);
            }
        }

        /// <summary>
        /// Clear the list of <see cref="OperationContext" />
        /// </summary>
        public void Clear()
        {
            if (operationContextList != null)
            {
                operationContextList.Clear();
            }
        }

        /// <summary>
        /// Gets an enumerator over all <see cref="OperationContext" />
        /// </summary>
        public IEnumerator<OperationContext> GetEnumerator()
        {
            if (operationContextList == null)
            {
                // A null list enumerates as empty rather than throwing.
                return Enumerable.Empty<OperationContext>().GetEnumerator();
            }

            // The enumerator is live over the list, so changing the collection while enumerating
            // throws.
            var enumerator = (IEnumerator<OperationContext>)operationContextList.GetEnumerator();
            return enumerator;
        }

        /// <summary>
        /// Gets an enumerator over all <see cref="OperationContext" />
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Clear the list of <see cref="OperationContext" />
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Clear the list of <see cref="OperationContext" />
        /// </summary>
        /// <param name="disposing">Default parameter from framework functions.</param>
        private void Dispose(bool disposing)
        {
            if (disposing && operationContextList != null)
            {
                // Only the references are cleared; the contexts themselves are not disposed, and
                // the instance stays usable.
                operationContextList.Clear();
            }
        }
    }
}
