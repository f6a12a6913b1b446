/*
 * Keeps every AdapterMonitor that registers and rematches all of them to the current interfaces
 * when the system reports an address or availability change. The static constructor subscribes
 * once, when the class is first used, which is the first AddAdapterMonitor call. Each change is
 * handled on a thread-pool task so the notifying thread is not blocked.
 */
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace PRIRORA.NetworkUtils
{
    // Event class to be able to invoke the OnNetworkChanged event immediately AND
    // wire it up to the client listeners to the Network changed handler
    internal static class AdapterMonitors
    {
        private static readonly PRIRORA.Severity.SeverityTraceSource s_trace = new PRIRORA.Severity.SeverityTraceSource("AdapterMonitors", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Monitors are only ever added, never removed, so they stay reachable and keep sampling
        /// for the life of the process.
        /// </summary>
        private static readonly List<AdapterMonitor> s_adapterMonitors = new List<AdapterMonitor>();
        
        private static readonly object s_adapterMonitorsLock = new object();

        static AdapterMonitors()
        {
            NetworkChange.NetworkAddressChanged += OnNetworkChanged;
            NetworkChange.NetworkAvailabilityChanged += OnNetworkChanged;
        }

        internal static void AddAdapterMonitor(AdapterMonitor monitor)
        {
            lock (s_adapterMonitorsLock)
            {
                s_adapterMonitors.Add(monitor);
            }
        }

        private static void OnNetworkChanged(object sender, EventArgs e)
        {
            // The task is discarded, so every exception must be caught inside it.
            _ = Task.Run(() =>
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("AdapterMonitors.OnNetworkChanged");

                    // Enumerated once per change, outside the list lock, and shared by every
                    // monitor.
                    NetworkInterface[] allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

                    lock (s_adapterMonitorsLock)
                    {
                        // Each monitor's interface lock is taken while this list lock is held, so
                        // a running Update delays the whole pass.
                        s_adapterMonitors.ForEach(am => am.UpdateNetworkInterfaceFromConnectionName(allNetworkInterfaces));
                    }
                }
                catch (Exception ex)
                {
                    if (!(ex is NetworkInformationException))
                    {
                        s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"AdapterMonitors.OnNetworkChanged failed with {ex}");
                    }
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            });
        }
    }
}
