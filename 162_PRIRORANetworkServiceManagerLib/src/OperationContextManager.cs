/*
 * Tracks one WCF OperationContext per subscriber key and forgets it once its channel closes or
 * faults. Storing a context replaces any previous one for that key and hooks the callback
 * channel's Closed and Faulted events. Either event triggers a scan that removes every closed or
 * faulted entry and then raises OperationContextRemoved once per removed key. All dictionary
 * access happens under a lock on the dictionary, and readers get single entries or a copy.
 */
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using PRIRORA.NetworkUtils.Platform;

namespace PRIRORA.NetworkServiceManagerLib
{
    public class OperationContextManager
    {
        /// <summary>
        /// Declared in the non-generic base so that one trace source is shared by all generic
        /// instantiations; a static field in the generic class would exist once per closed type.
        /// </summary>
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("OperationContextManager", SourceLevels.Warning);
    }

    public class OperationContextManager<TKey, TInterface> : OperationContextManager
    {
        public class OperationContextRemovedEventArgs : EventArgs
        {
            public TKey Key { get; set; }
        }

        public event EventHandler<OperationContextRemovedEventArgs> OperationContextRemoved;

        private readonly Dictionary<TKey, OperationContext> m_operationContexts =
        new Dictionary<TKey, OperationContext>();

        //===============================================================================================

        public void StoreCurrentOperationContext(TKey key)
        {
            StoreOperationContext(key, OperationContext.Current);
        }

        public void StoreOperationContext(TKey key, OperationContext operationContext)
        {
            lock (m_operationContexts)
            {
                // Unhooks and drops any existing context for the key first, so the Add below
                // cannot throw on a duplicate key and the old channel's events no longer reach
                // this manager; the nested lock is re-entrant on the same thread.
                RemoveOperationContext(key);

                m_operationContexts.Add(key, operationContext);

                ICommunicationObject obj = operationContext.GetCallbackChannel<TInterface>() as ICommunicationObject;

                obj.Closed += OnSubscriberClosed;
                obj.Faulted += OnSubscriberFaulted;
            }
        }

        public void RemoveOperationContext(TKey key)
        {
            lock (m_operationContexts)
            {
                // A missing key is a no-op.
                if (m_operationContexts.ContainsKey(key))
                {
                    var obj = m_operationContexts[key].GetCallbackChannel<TInterface>() as ICommunicationObject;

                    // Handlers are removed before the entry so that later events from this channel
                    // no longer trigger scans.
                    obj.Closed -= OnSubscriberClosed;
                    obj.Faulted -= OnSubscriberFaulted;

                    m_operationContexts.Remove(key);
                }
            }
        }

        private void RaiseOperationContextRemoved(TKey key)
        {
            this.OperationContextRemoved?.Invoke(this, new OperationContextRemovedEventArgs { Key = key });
        }

        private void RemoveClosedOrFaultedSubscribers()
        {
            List<TKey> subscribersWhoHaveGone;
            lock (m_operationContexts)
            {
                // Checks the session channel state of every entry, not only the one whose event
                // fired, so one event can sweep several departed subscribers.
                subscribersWhoHaveGone = (from subscriber in m_operationContexts
                                          where (subscriber.Value.Channel.State == CommunicationState.Closed) ||
                                                (subscriber.Value.Channel.State == CommunicationState.Faulted)
                                          select subscriber).Select(subsciber => subsciber.Key).ToList();
                foreach (var key in subscribersWhoHaveGone)
                {
                    RemoveOperationContext(key);
                }
            }

            // Events are raised after the lock is released so handlers run without blocking other
            // users of the dictionary; if Closed follows Faulted on the same channel, the second
            // scan finds nothing and raises nothing.
            foreach (var key in subscribersWhoHaveGone)
            {
                RaiseOperationContextRemoved(key);
            }
        } // RemoveClosedOrFaultedSubscribers

        private void OnSubscriberFaulted(object sender, EventArgs e)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "OnSubscriberFaulted called.");

            RemoveClosedOrFaultedSubscribers();
        }

        private void OnSubscriberClosed(object sender, EventArgs e)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "OnSubscriberClosed called.");

            RemoveClosedOrFaultedSubscribers();
        }

        public OperationContext GetOperationContext(TKey key)
        {
            OperationContext operationContext;

            lock (m_operationContexts)
            {
                m_operationContexts.TryGetValue(key, out operationContext);
            }

            return operationContext;
        }

        public TInterface GetCallbackChannel(TKey key)
        {
            OperationContext operationContext;
            lock (m_operationContexts)
            {
                m_operationContexts.TryGetValue(key, out operationContext);
            }

            // Returns default(TInterface), which is null for interfaces, when no context is stored
            // for the key.
            return operationContext != null ? operationContext.GetCallbackChannel<TInterface>() : default(TInterface);
        }

        /// <summary>
        ///   Get a copy of the dictionary at this time.
        /// </summary>
        /// <returns>
        ///   A copy of the dictionary.
        /// </returns>
        public Dictionary<TKey, OperationContext> GetOperationContexts()
        {
            lock (m_operationContexts)
            {
                return new Dictionary<TKey, OperationContext>(m_operationContexts);
            }
        }

        public void Show(string preamble)
        {
            Console.WriteLine($"{preamble}OperationContexts keyed by [{typeof(TKey)}]:");

            lock (m_operationContexts)
            {
                foreach (var item in m_operationContexts)
                {
                    // Created is only a placeholder, printed after the error line when reading the
                    // state throws.
                    CommunicationState commState = CommunicationState.Created;

                    try
                    {
                        commState = item.Value.Channel.State;
                    }
                    catch (Exception x)
                    {
                        Console.WriteLine($"{preamble}  Could not get channel state for {item.Key} because {x}");
                    }

                    Console.WriteLine($"{preamble}  Subscription key [{item.Key}] channel state {commState}");
                }
            }
        }
    }
}
