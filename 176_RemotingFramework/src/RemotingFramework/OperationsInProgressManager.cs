/*
 * Tracks a list of WCF OperationContext objects that can be added, removed, cleared and
 * enumerated. The backing list is only created on the first Add, so every other member checks for
 * null first, and Dispose just empties the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace PRIRORA.RemotingFramework
{
    internal sealed class OperationsInProgressManager : IEnumerable<OperationContext>, IDisposable
    {
        /// <summary>
        /// Stays null until the first Add; duplicates are allowed, and Remove drops only the first
        /// matching entry.
        /// </summary>
        private List<OperationContext> operations;

        public OperationsInProgressManager() { }

        public void Add(OperationContext operation)
        {
            if (this.operations == null) { this.operations = new List<OperationContext>() { operation }; }
            else { this.operations.Add(operation); }
        }

        public void Remove(OperationContext operation)
        {
            if (this.operations != null) { this.operations.Remove(operation); }
        }

        public void Clear()
        {
            if (operations != null) { operations.Clear(); }
        }

        public IEnumerator<OperationContext> GetEnumerator()
        {
            // Before any Add, enumeration yields nothing instead of failing on the null list.
            if (operations == null) { return Enumerable.Empty<OperationContext>().GetEnumerator(); }
            return operations.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing && this.operations != null)
            {
                this.operations.Clear();
            }
        }
    }
}
