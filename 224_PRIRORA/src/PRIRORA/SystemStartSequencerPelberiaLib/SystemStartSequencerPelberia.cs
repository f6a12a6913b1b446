using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using PRIRORA.Severity;

namespace PRIRORA.SystemStartSequencerPelberiaLib
{
    /// <summary>
    /// Controls the start sequencers of the other machines (exit, shutdown, stack dump) through
    /// their SystemStartSequencerPelberia services, and, once InitService has run, serves this
    /// machine's own (the Delegate).
    /// </summary>
    public class SystemStartSequencerPelberia : IPelberiaDelegate
    {
        /// <summary>
        /// The delegate for this machine's own service; null until InitService has run.
        /// </summary>
        public IPelberiaDelegate Delegate
        {
            get { return m_serviceManager != null ? this : null; }
        }

        /// <summary>
        /// Starts this machine's SystemStartSequencerPelberia service.
        /// </summary>
        public void InitService()
        {
            lock (m_lock)
            {
                if (m_serviceManager == null)
                {
                    m_serviceManager = new SystemStartSequencerPelberiaServiceManager();
                }
            }
        }

        /// <summary>
        /// Adds (or replaces) the peer sequencer at the given address.
        /// </summary>
        public void AddRemoteClientIpAddressAndSlot(string ipAddress, int slot)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "AddRemoteClientIpAddressAndSlot: {0} slot {1}", ipAddress, slot);
            var client = new SystemStartSequencerPelberiaClient(SystemStartSequencerPelberiaServiceManager.MakeServiceUri(ipAddress));
            SystemStartSequencerPelberiaClient old;
            lock (m_lock)
            {
                m_clients.TryGetValue(ipAddress, out old);
                m_clients[ipAddress] = client;
            }
            old?.Dispose();
        }

        /// <summary>
        /// Removes the peer sequencer at the given address.
        /// </summary>
        public void RemoveRemoteClientIpAddress(string ipAddress)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "RemoveRemoteClientIpAddress: {0}", ipAddress);
            SystemStartSequencerPelberiaClient old;
            lock (m_lock)
            {
                if (m_clients.TryGetValue(ipAddress, out old))
                {
                    m_clients.Remove(ipAddress);
                }
            }
            old?.Dispose();
        }

        /// <summary>
        /// Asks every peer sequencer to exit, and to shut its machine down when shutdown is set.
        /// </summary>
        public void ExitOtherSystemStartSequencers(bool shutdown)
        {
            foreach (var client in ConnectedClients())
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "ExitOtherSystemStartSequencers: {0} shutdown {1}", client, shutdown);
                client.RequestServerExit(shutdown);
            }
        }

        /// <summary>
        /// Waits until every peer asked to exit has reported full exit progress or gone, at most
        /// timeoutMs milliseconds.
        /// </summary>
        public void WaitForOtherSystemStartSequencersToExit(int timeoutMs)
        {
            var stopwatch = Stopwatch.StartNew();
            while (stopwatch.ElapsedMilliseconds < timeoutMs)
            {
                List<SystemStartSequencerPelberiaClient> clients;
                lock (m_lock)
                {
                    clients = m_clients.Values.ToList();
                }

                if (clients.All(client => !client.IsConnected || client.Callback.LastExitProgress >= 100))
                {
                    return;
                }
                Thread.Sleep(WaitPollMs);
            }
            s_trace.TraceEvent(TraceEventType.Warning, 0, "WaitForOtherSystemStartSequencersToExit: timed out after {0} ms", timeoutMs);
        }

        /// <summary>
        /// Asks every peer sequencer for a stack dump.
        /// </summary>
        public void RequestStackDumpOfOtherSystemStartSequencers()
        {
            foreach (var client in ConnectedClients())
            {
                client.RequestServerStackDump();
            }
        }

        /// <summary>
        /// The peers' clients; a client that lost its connection is replaced by a new one first.
        /// </summary>
        private List<SystemStartSequencerPelberiaClient> ConnectedClients()
        {
            List<string> lost;
            lock (m_lock)
            {
                lost = m_clients.Where(pair => !pair.Value.IsConnected).Select(pair => pair.Key).ToList();
            }
            foreach (string ipAddress in lost)
            {
                AddRemoteClientIpAddressAndSlot(ipAddress, 0);
            }
            lock (m_lock)
            {
                return m_clients.Values.Where(client => client.IsConnected).ToList();
            }
        }

        #region IPelberiaDelegate

        event EventHandler IPelberiaDelegate.StackDumpRequested
        {
            add { m_serviceManager.Service.StackDumpRequested += value; }
            remove { m_serviceManager.Service.StackDumpRequested -= value; }
        }

        event EventHandler<ExitRequestedEventArgs> IPelberiaDelegate.ExitRequested
        {
            add { m_serviceManager.Service.ExitRequested += value; }
            remove { m_serviceManager.Service.ExitRequested -= value; }
        }

        void IPelberiaDelegate.TriggerSelfExit()
        {
            ((ISystemStartSequencerPelberiaService)m_serviceManager.Service).RequestExit(false);
        }

        void IPelberiaDelegate.TriggerRemoteExit()
        {
            ExitOtherSystemStartSequencers(false);
        }

        void IPelberiaDelegate.TriggerSelfShutdown()
        {
            ((ISystemStartSequencerPelberiaService)m_serviceManager.Service).RequestExit(true);
        }

        void IPelberiaDelegate.TriggerRemoteShutdown()
        {
            ExitOtherSystemStartSequencers(true);
        }

        void IPelberiaDelegate.TriggerStackDump()
        {
            ((ISystemStartSequencerPelberiaService)m_serviceManager.Service).RequestStackDump();
        }

        void IPelberiaDelegate.UpdateExitProgress(int progress)
        {
            m_serviceManager.Service.InformSubscriberOfExitProgress(progress);
        }

        #endregion

        private const int WaitPollMs = 100;

        private readonly object m_lock = new object();
        private readonly Dictionary<string, SystemStartSequencerPelberiaClient> m_clients = new Dictionary<string, SystemStartSequencerPelberiaClient>();
        private SystemStartSequencerPelberiaServiceManager m_serviceManager;

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("SystemStartSequencerPelberia", SourceLevels.Information);
    }
}
