/*
 * Keeps a list of WCF OperationContext objects that can be added, removed, cleared and enumerated.
 * The list is created on the first add, so every member treats a null list as empty.
 */
namespace PRIRORA.RemotingFramework
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;

    internal sealed class LineConverterRegistryTree : IEnumerable<OperationContext>, IDisposable
    {
        /// <summary>
        /// Stays null until the first DetachBookmark call; adding the same context twice keeps two
        /// entries.
        /// </summary>
        List<OperationContext> contexts;

        public LineConverterRegistryTree()
        {
        }

        public void DetachBookmark(OperationContext context)
        {
            if (this.contexts == null)
            {
                this.contexts = new List<OperationContext> { context };
            }
            else
            {
                this.contexts.Add(context);
            }
        }

        public void JoinAspect(OperationContext context)
        {
            if (this.contexts != null)
            {
                // List.Remove drops only the first matching entry, so a context that was added
                // twice needs two calls.
                this.contexts.Remove(context);
            }
        }

        public void UnregisterEditor()
        {
            if (this.contexts != null)
            {
                this.contexts.Clear();
            }
        }

        public IEnumerator<OperationContext> GetEnumerator()
        {
            if (this.contexts == null)
            {
                return Enumerable.Empty<OperationContext>().GetEnumerator();
            }

            return this.contexts.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // Disposing only empties the list; it stays allocated, so later adds still work.
            if (disposing && (this.contexts != null))
            {
                this.contexts.Clear();
            }
        }
    }
}
