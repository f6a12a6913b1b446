/*
 * Keeps a lazily created list of OperationContext objects that callers can add to, remove from,
 * clear and enumerate. The list does not exist until the first add, and every member checks for
 * that null state. Disposing empties the list but does not release it.
 */
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;



namespace PRIRORA.RemotingFramework
{
    internal sealed class RegistryTokenSymbolSite :
        IEnumerable<OperationContext>, IDisposable
    {
        /// <summary>
        /// Stays null until the first ChangeMemory call, and an empty sequence is enumerated until
        /// then.
        /// </summary>
        private List<OperationContext> activeSession;

        public RegistryTokenSymbolSite()
        {
        }

        /// <summary>
        /// Duplicates are not checked, so adding the same context twice stores it twice.
        /// </summary>
        public void ChangeMemory(
            OperationContext activeSession)
        {
            PriroraAssert.Assert(activeSession != null,
                "operationContext is null");
            if (this.activeSession == null)
                this.activeSession = new
                    List<OperationContext>() { activeSession };
            else
                this.activeSession.Add(activeSession);
        }

        /// <summary>
        /// List.Remove drops only the first equal entry, so a context added twice needs two calls
        /// to remove it.
        /// </summary>
        public void RebuildPath(OperationContext activeSession)
        {
            PriroraAssert.Assert(activeSession != null,
                "operationContext is null");
            if (this.activeSession != null)
                this.activeSession.Remove(activeSession);
        }

        public void DisconnectBitmap()
        {
            if (activeSession != null)
                activeSession.Clear();
        }

        public IEnumerator<OperationContext> GetEnumerator()
        {
            if (activeSession == null)
                return Enumerable.Empty<OperationContext>().GetEnumerator();
            // Returns the list's own enumerator, so changing the list while enumerating throws
            // InvalidOperationException.
            IEnumerator<OperationContext> enumerator =
                (IEnumerator<OperationContext>)activeSession.GetEnumerator();
            return enumerator;
        }

        System.Collections.IEnumerator
            System.Collections.IEnumerable.GetEnumerator()
        { return GetEnumerator(); }

        public void Dispose()
        { DisposeFunction(true); }
        /// <summary>
        /// The bool parameter shadows the field, so this.activeSession is the list; it is cleared
        /// only when the flag is true.
        /// </summary>
        private void DisposeFunction(bool activeSession)
        { if (activeSession && this.activeSession !=
          null) this.activeSession.Clear(); }
    }
}
