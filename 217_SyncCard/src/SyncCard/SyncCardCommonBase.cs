/*
 * Shares connection state between derived card types: a connection, its description text and a
 * firmware-update flag, all read and changed under one lock object. Connected, DescribeInfo and
 * CloseConnection each take that lock, and the finalizer closes a connection still held when the
 * object is collected.
 */
using System;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.FtdiComms;

namespace SyncCard
{
    /// <summary>
    /// Base functionality shared by Sync Card and CardSim.
    /// </summary>
    internal abstract class SyncCardCommonBase
    {
        protected SyncCardCommonBase(string logPrefix)
        {
            m_logPrefix = logPrefix;
        }

        private static readonly PRIRORA.Severity.SeverityTraceSource s_trace = new PRIRORA.Severity.SeverityTraceSource("ConnectionHandler");

        /// <summary>
        /// Runs on the finalizer thread if the object is collected with a connection still set; the
        /// null check avoids the error trace CloseConnection writes for an already-null connection.
        /// </summary>
        ~SyncCardCommonBase()
        {
            if (m_connection != null)
            {
                CloseConnection();
            }
        }

        public bool Connected
        {
            get
            {
                lock (m_mutex)
                {
                    // False both when no connection is held and when one is held but reports
                    // itself not open.
                    return (m_connection != null) && m_connection.ConnectionOpen;
                }
            }
        }

        public virtual void DescribeInfo(string prefix)
        {
            lock (m_mutex)
            {
                System.Console.WriteLine($"{prefix}FTDI Description: {m_description ?? "No description. Not Connected?"}");
                System.Console.WriteLine($"{prefix}Updating Firmware: {m_updatingFirmware}");

                if (m_connection == null)
                {
                    System.Console.WriteLine($"{prefix}Connection: Connection NULL.");
                }
                else
                {
                    System.Console.WriteLine($"{prefix}Connection:");
                    m_connection.Show(prefix + "  ");
                }
            }
        }

        internal void CloseConnection()
        {
            lock (m_mutex)
            {
                // A second close is logged as an error and ignored rather than thrown.
                if (m_connection == null)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "CloseConnection: Asked to close already closed card.");
                    return;
                }
                s_trace.TraceEvent(TraceEventType.Information, 0, "CloseConnection: Closing connection {0}", m_connection.Serial);
                m_connection.Close();
                m_connection = null;
                // Clearing the description makes DescribeInfo fall back to its not-connected text.
                m_description = null;
            }
        }

        internal string LogPrefix => m_logPrefix;

        protected bool m_updatingFirmware;
        protected Connection m_connection;
        protected string m_description;
        protected readonly object m_mutex = new object();
        protected readonly string m_logPrefix;
    }
}
