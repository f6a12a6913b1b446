/*
 * Adds a keep-alive loop to OperationContextManager: a one-shot timer fires SendKeepAlive, which
 * sends OneWayKeepAlive over the callback channel of every stored context and then re-arms the
 * timer. Because the timer is re-armed only after a pass finishes, passes never overlap. The first
 * pass runs 10 seconds after construction and each later one 2 seconds after the previous one
 * ended. A failed send aborts that channel, and once shutdown has begun the timer is no longer
 * re-armed.
 */
using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkServiceManagerLib
{
    public class OperationContextManagerWithKeepAlive<TKey, TInterface> : OperationContextManager<TKey, TInterface>
    where TInterface : NetworkUtils.Platform.IKeepAlive
    {
        private readonly Timer m_keepAliveTimer;
        private readonly object m_keepAliveTimerLock = new object();

        private readonly TimeSpan m_initialKeepAliveDelay = TimeSpan.FromSeconds(10);
        private readonly TimeSpan m_keepAliveDelay = TimeSpan.FromSeconds(2);

        /// <summary>
        /// When set, this replaces each channel's OperationTimeout only for the duration of its
        /// keep-alive call; null leaves the channel's own timeout in place.
        /// </summary>
        private readonly TimeSpan? m_callbackOperationTimeout;

        public OperationContextManagerWithKeepAlive(TimeSpan? callbackOperationTimeout = null)
        {
            m_callbackOperationTimeout = callbackOperationTimeout;

            // Start the keep alive timer
            s_trace.TraceEvent(TraceEventType.Information, 0, $"OperationContextManagerWithKeepAlive: Starting keep alive timer for {typeof(TInterface)}.");
            lock (m_keepAliveTimerLock)
            {
                // An infinite period makes the timer fire once; SendKeepAlive re-arms it after
                // each pass.
                m_keepAliveTimer = new Timer(SendKeepAlive, null,
                                             m_initialKeepAliveDelay,
                                             Timeout.InfiniteTimeSpan);
            }
        }

        private void SendKeepAlive(object state)
        {
            // Returning here also skips the re-arm in the finally block, so the timer stops for
            // good.
            if (LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                return;
            }

            try
            {
                ThreadManager.AddAndSetDebugName($"OperationContextManager[{typeof(TInterface)}].SendKeepAlive");

                // Iterates a copy, so subscriptions stored or removed during the pass do not
                // disturb the loop.
                foreach (var operationContext in GetOperationContexts())
                {
                    TimeSpan? prevValue = null;
                    try
                    {
                        if (m_callbackOperationTimeout.HasValue)
                        {
                            prevValue = operationContext.Value.Channel.OperationTimeout;

                            operationContext.Value.Channel.OperationTimeout = m_callbackOperationTimeout.Value;
                        }

                        s_trace.TraceEvent(TraceEventType.Verbose, 0, $"[{typeof(TInterface)}]: SendKeepAlive: Sending keep alive.");

                        operationContext.Value.GetCallbackChannel<TInterface>().OneWayKeepAlive($"Keep alive from {typeof(TInterface)} (on {Singleton<HostNetworkInfo>.Instance.GetMainOrLoopbackIpAddress()})");
                    }
                    catch (Exception x)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0,
                            $"[{typeof(TInterface)}]: SendKeepAlive: Sending keep alive failed with: {x.Message} : {x.GetType()}");

                        // Abort leaves the channel in the Closed state, so the base class's next
                        // sweep for closed or faulted channels drops this entry.
                        operationContext.Value.Channel?.Abort();
                    }
                    finally
                    {
                        // The previous timeout is restored whether or not the send succeeded;
                        // prevValue stays null when no override was applied.
                        if (prevValue.HasValue)
                        {
                            if (operationContext.Value.Channel != null)
                            {
                                operationContext.Value.Channel.OperationTimeout = prevValue.Value;
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0,
                    $"[{typeof(TInterface)}]: SendKeepAlive: Unexpected exception: {x}");
            }
            finally
            {
                try
                {
                    if (!LifetimeManagement.ApplicationHasBegunShuttingDown)
                    {
                        lock (m_keepAliveTimerLock)
                        {
                            // Re-arms a single shot 2 seconds out; the lock pairs with the one
                            // around the timer's creation in the constructor.
                            m_keepAliveTimer?.Change(m_keepAliveDelay, Timeout.InfiniteTimeSpan);
                        }
                    }
                }
                catch (Exception x)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0,
                        $"[{typeof(TInterface)}]: SendKeepAlive: Exception resetting timer {x}");
                }

                ThreadManager.ClearDebugName();
            }
        }
    }
}
