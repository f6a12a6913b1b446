/*
 * Defines TRACE so that trace calls conditioned on that symbol are compiled in. The class is the
 * base for a card identified by a serial number that holds at most one Connection, guarded by a
 * shared lock. The card counts as online exactly while that connection is present. Show prints the
 * card's description, firmware-update flag and connection details. CloseConnection logs the close,
 * then closes and clears the link. The finalizer calls it if a connection remains.
 */
#define TRACE

using System;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.SerialFramework;
using PRIRORA.Severity;

namespace PRIRORA.SyncCard
{
    public abstract class MultiFormatIoCard : Card
    {
        protected bool m_updatingFirmware;
        protected Connection m_connection;
        protected readonly string m_serial;
        protected string m_description;
        /// <summary>
        /// IsOnline, Show and CloseConnection all take this lock, so a connection cannot be cleared
        /// while it is being read or printed.
        /// </summary>
        protected readonly object m_connectionLock = new object();

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MultiFormatIoCard", SourceLevels.All, true, false);

        protected MultiFormatIoCard(string serial)
        {
            m_serial = serial;
        }

        /// <summary>
        /// Finalizer closes the link if still open.
        /// </summary>
        ~MultiFormatIoCard()
        {
            if (m_connection != null)
            {
                CloseConnection();
            }
        }

        public bool IsOnline
        {
            get
            {
                // Reading under the lock makes a close running on another thread either fully
                // visible or not at all.
                lock (m_connectionLock)
                {
                    return m_connection != null;
                }
            }
        }

        internal string Serial
        {
            get { return m_serial; }
        }

        public virtual void Show(string preamble)
        {
            lock (m_connectionLock)
            {
                Console.WriteLine("{0}FTDI Description: {1}", preamble, m_description);
                Console.WriteLine("{0}Updating Firmware: {1}", preamble, m_updatingFirmware);
                if (m_connection == null)
                {
                    Console.WriteLine("{0}Connection: NOT CONNECTED", preamble);
                }
                else
                {
                    Console.WriteLine("{0}Connection:", preamble);
                    m_connection.Show(preamble + "  ");
                }
            }
        }

        /// <summary>
        /// Prints one line per state with a 1-based index. For example, {true, false} prints "[1]:
        /// True" and then "[2]: False", each after the preamble.
        /// </summary>
        protected static void ShowStates(string preamble, bool[] states)
        {
            for (int i = 0; i < states.Length; i++)
            {
                Console.WriteLine("{0}[{1}]: {2}", preamble, i + 1, states[i]);
            }
        }

        internal virtual void CloseConnection()
        {
            lock (m_connectionLock)
            {
                // A second close is logged as an error and ignored rather than thrown.
                if (m_connection == null)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "CloseConnection: Asked to close already closed card.");
                    return;
                }

                SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "CloseConnection: Closing connection {0}", m_connection.Serial);
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "CloseConnection: Closing connection {0}", m_connection.Serial);
                m_connection.Close();
                // Clearing the field makes IsOnline false, and any later close becomes a logged
                // no-op.
                m_connection = null;
            }
        }
    }
}
