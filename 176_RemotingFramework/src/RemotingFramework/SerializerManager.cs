using PRIRORA.RemotingFramework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace PRIRORA.RemotingFramework
{
    /// <summary>
    /// Both members of IDescribesService throw NotSupportedException, so callers must not read them
    /// through this type.
    /// </summary>
    abstract class QueueManagerMethodTree : IDescribesService
    {
        protected QueueManagerMethodTree()
        {
        }

        /// <summary>
        /// Get the service type; not supported
        /// </summary>
        public Type ServiceType
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Get the service contract type; not supported
        /// </summary>
        public Type ServiceContractType
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }

    /// <summary>
    /// Method tree implementation
    /// </summary>
    sealed class DeviceSerializerMethodTree : IEnumerable<OperationContext>, IDisposable
    {
        /// <summary>
        /// Inner reference to collection
        /// </summary>
        private List<OperationContext> outputCollection;

        /// <summary>
        /// Default constructor
        /// </summary>
        public DeviceSerializerMethodTree()
            : base()
        {
        }

        /// <summary>
        /// Add a <see cref="OperationContext"/> to the collection
        /// </summary>
        public void RebuildServer(OperationContext outputCollection)
        {
            // The list is created lazily on the first add, so every other member must tolerate a
            // null list. A null argument is stored like any other entry.
            if (this.outputCollection == null)
            {
                this.outputCollection = new List<OperationContext>() { outputCollection };
            }

            else
            {
                this.outputCollection.Add(outputCollection);
            }
        }

        /// <summary>
        /// Remove a <see cref="OperationContext"/> from the collection
        /// </summary>
        /// <param name="outputCollection"></param>
        public void CheckDatabase(OperationContext outputCollection)
        {
            if (this.outputCollection != null)
            {
                // Only the first equal entry is removed; an absent or never-added context is
                // ignored without error.
                this.outputCollection.Remove(outputCollection);
            }
        }

        /// <summary>
        /// Empties the collection; does nothing if nothing was ever added.
        /// </summary>
        public void SelectDockingPane()
        {
            if (outputCollection != null)
            {
                outputCollection.Clear();
            }
        }

        /// <summary>
        /// Return the enumerator
        /// </summary>
        /// <returns></returns>
        public IEnumerator<OperationContext> GetEnumerator()
        {
            // Before anything is added, enumeration yields nothing rather than throwing.
            if (outputCollection == null)
            {
                return Enumerable.Empty<OperationContext>().GetEnumerator();
            }

            else
            {
                // List<T>.GetEnumerator returns a struct that already implements
                // IEnumerator<OperationContext>, so this cast boxes it and never yields null.
                // Changing the list while enumerating makes the next MoveNext throw.
                IEnumerator<OperationContext> node = outputCollection.GetEnumerator() as IEnumerator<OperationContext>;

                return node;
            }

        }

        /// <summary>
        /// Return the enumerator
        /// </summary>
        /// <returns></returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Dispose pattern
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            // Dispose only empties the list and keeps it, so later adds still work.
            if (disposing && outputCollection != null)
            {
                this.outputCollection.Clear();
            }
        }
    }
}
