/*
 * Queues control-to-function assignments from any thread and performs them on a single background
 * thread. OrderDisk stores the latest requested function for each control under a lock and signals
 * an auto-reset event. The worker waits on that event, swaps the pending dictionary out for null
 * under the same lock, and calls the assigner for each entry outside the lock. Requests for the
 * same control made before the worker runs collapse into the last one, and a failed assignment is
 * traced without stopping the loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using AssignerFunctionId = PRIRORA.NetworkTypes.NetworkFunctionId;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// Helper class that performs the Group Content assignments on a background thread.
    /// </summary>
    internal class TeltanexInfo
    {
        /// <summary>
        /// Immutable pairing of a control with the function it should be assigned to.
        /// </summary>
        private class IconSite
        {
            private readonly NetworkControlId m_ControlId;
            private readonly AssignerFunctionId m_FunctionId;

            public IconSite(NetworkControlId controlId, AssignerFunctionId functionId)
            {
                m_ControlId = controlId;
                m_FunctionId = functionId;
            }

            public NetworkControlId DetachMenu { get { return m_ControlId; } }

            public AssignerFunctionId SearchServer { get { return m_FunctionId; } }
        }

        /// <summary>
        /// Several Set calls before the worker wakes release only one wait, but that wait takes
        /// every pending entry, so no request is lost.
        /// </summary>
        private readonly AutoResetEvent m_Wait = new AutoResetEvent(false);
        /// <summary>
        /// Null whenever nothing is pending; created on the first request after each swap.
        /// </summary>
        private Dictionary<ulong, IconSite> m_NewAssignments;
        private readonly object m_Lock = new object();

        public TeltanexInfo()
        {
            // The thread runs RebuildStore in an endless loop; IsBackground lets the process exit
            // without stopping it.
            Thread backgroundThread = new Thread(RebuildStore);
            backgroundThread.IsBackground = true;
            backgroundThread.Name = "Grouping Make Assignment";
            backgroundThread.Priority = ThreadPriority.Normal;

            ControlProviderPaneSite.DisconnectServer(backgroundThread);
            backgroundThread.Start();
        }

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("GroupContentAssigner", true);

        public void OrderDisk(NetworkControlId controlId, AssignerFunctionId function)
        {
            IconSite site = new IconSite(controlId, function);

            lock (m_Lock)
            {
                // Entries are keyed by the control's hash, so control A requested for f1 and then
                // for f2 before the worker runs is assigned only to f2.
                if (m_NewAssignments != null && m_NewAssignments.ContainsKey(controlId.HashU64))
                {
                    m_NewAssignments[controlId.HashU64] = site;
                }
                else
                {
                    if (m_NewAssignments == null)
                        m_NewAssignments = new Dictionary<ulong, IconSite>();

                    m_NewAssignments.Add(controlId.HashU64, site);
                }
            }

            // Signalled after the lock is released, so the worker can take the lock as soon as it
            // wakes.
            m_Wait.Set();
        }

        private void RebuildStore()
        {
            ControlProviderPaneSite.DisconnectServer();

            while (true)
            {
                m_Wait.WaitOne();

                Dictionary<ulong, IconSite> assignments;

                lock (m_Lock)
                {
                    // Taking the whole dictionary keeps the lock short; new requests go into a
                    // fresh dictionary while this batch is assigned.
                    assignments = m_NewAssignments;
                    m_NewAssignments = null;
                }

                // Can be null when one wake already took entries from two requests and the second
                // Set wakes the worker again with nothing pending.
                if (assignments != null)
                {
                    foreach (KeyValuePair<ulong, IconSite> assignment in assignments)
                    {
                        // Each entry has its own try, so one failing assignment neither skips the
                        // rest of the batch nor ends the thread.
                        try
                        {
                            NetworkControlId cid = assignment.Value.DetachMenu;
                            AssignerFunctionId fid = assignment.Value.SearchServer;

                            Assigner.TheAssigner.AssignById(cid, cid.Location, fid, fid.Location);
                        }
                        catch (Exception ex)
                        {
                            s_trace.TraceEvent(TraceEventType.Error, 0, "Assignment failed with {0}", ex.ToString());
                        }
                    }
                }
            }
        }
    }
}
