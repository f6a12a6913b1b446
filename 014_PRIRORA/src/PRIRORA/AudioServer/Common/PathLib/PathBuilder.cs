/*
 * Abstract single-instance path builder that holds the path store a subclass registers and lets
 * code wait for a regularity to be created. The protected constructor asserts no other builder
 * exists and publishes itself as Instance. CallWhenRegularityCreated runs a callback at once for a
 * regularity already marked created, or queues it; the subclass calls
 * CallRegularityCreatedCallbacks when it creates a regularity, which marks it created and runs the
 * queued callbacks.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Common.PathLib
{
    public abstract class PathBuilder
    {
        private static PathBuilder m_instance;

        protected PathBuilder()
        {
            PriroraAssert.Assert(m_instance == null, "Attempt to create more than one PathBuilder");
            m_instance = this;
        }

        protected static PathBuilder SingleInstance
        {
            get
            {
                PriroraAssert.Assert(m_instance != null, "PathBuilder.SingleInstance called before an instance has been created");
                return m_instance;
            }
        }

        public static PathBuilder Instance
        {
            get { return SingleInstance; }
        }

        /// <summary>
        /// Set once by a subclass through RegisterPathStore; reading PathStore before then fails
        /// the assert.
        /// </summary>
        private IStoresPaths m_pathStore;

        public IStoresPaths PathStore
        {
            get
            {
                PriroraAssert.Assert(m_pathStore != null, "PathBuilder must have a PathStore registered");
                return m_pathStore;
            }
        }

        protected void RegisterPathStore(IStoresPaths pathStore)
        {
            PriroraAssert.Assert(m_pathStore == null, "PathBuilder.RegisterPathStore but a PathStore is already registered.");
            m_pathStore = pathStore;
        }

        private readonly Dictionary<AssignerRegularity, List<System.Action<AssignerRegularity>>> m_callbackCache =
            new Dictionary<AssignerRegularity, List<System.Action<AssignerRegularity>>>();

        /// <summary>
        /// Regularities already announced; once a regularity is here its callbacks are never queued
        /// again.
        /// </summary>
        private readonly HashSet<AssignerRegularity> m_createdRegularities = new HashSet<AssignerRegularity>();

        private readonly object m_callbackAccessLock = new object();

        public void CallWhenRegularityCreated(AssignerRegularity regularity, System.Action<AssignerRegularity> callbackAction)
        {
            bool isExisting;
            lock (m_callbackAccessLock)
            {
                isExisting = m_createdRegularities.Contains(regularity);

                // The check and the queueing share one lock step, so a creation cannot land
                // between them and leave the callback queued after the queue has been drained.
                if (!isExisting)
                {
                    List<System.Action<AssignerRegularity>> waitingCallbacks;
                    if (!m_callbackCache.TryGetValue(regularity, out waitingCallbacks))
                    {
                        waitingCallbacks = new List<System.Action<AssignerRegularity>>();
                        m_callbackCache.Add(regularity, waitingCallbacks);
                    }
                    waitingCallbacks.Add(callbackAction);
                }
            }

            if (isExisting)
            {
                // Run after the lock is released, so the callback may call back into this builder
                // without the lock held.
                callbackAction(regularity);
            }
        }

        protected void CallRegularityCreatedCallbacks(AssignerRegularity regularity)
        {
            List<System.Action<AssignerRegularity>> callbacks;
            lock (m_callbackAccessLock)
            {
                List<System.Action<AssignerRegularity>> list;
                m_callbackCache.TryGetValue(regularity, out list);
                // Copying and removing the list and marking the regularity created happen in one
                // locked step, so later registrations run immediately instead of joining a queue
                // that has already been taken.
                callbacks = list?.ToList();
                m_callbackCache.Remove(regularity);

                m_createdRegularities.Add(regularity);
            }

            // Callbacks run outside the lock on the caller's thread; a second call for the same
            // regularity finds no list and runs nothing.
            if (callbacks != null)
            {
                foreach (System.Action<AssignerRegularity> action in callbacks)
                {
                    action(regularity);
                }
            }
        }
    }
}
