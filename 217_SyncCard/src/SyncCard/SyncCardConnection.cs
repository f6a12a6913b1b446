/*
 * Holds the shared state for one card connection: a serializer object, a search description fixed
 * at construction, and a description that is set while connected. Every read or change of the
 * serializer happens under connectionLock, so status checks, printing and closing do not
 * interleave across threads. CloseConnection closes the serializer and clears both the serializer
 * and its description, and the finalizer calls it when a serializer is still held. This base class
 * never assigns connection or ftdiDescription itself.
 */
using System;
using System.Diagnostics;
using PRIRORA.Severity;

namespace SyncCard
{
    /// <summary>
    /// Base for a connection to a single Sync Card
    /// </summary>
    abstract class SyncCardConnection
    {
        protected bool updatingFirmware;

        /// <summary>
        /// Null means there is no connection; any code that reads or clears it takes connectionLock
        /// first.
        /// </summary>
        protected ActivityStackEditorSerializer connection;

        protected readonly string searchDescription;

        protected string ftdiDescription;

        protected readonly object connectionLock = new object();

        private static readonly SeverityTraceSource UISource = new SeverityTraceSource("ConnectionHandler");

        protected SyncCardConnection(string searchDescription)
        {
            this.searchDescription = searchDescription;
        }

        /// <summary>
        /// The finalizer closes a connection that is still open.
        /// </summary>
        ~SyncCardConnection()
        {
            if (connection != null)
            {
                CloseConnection();
            }
        }

        public bool IsConnectionOpen
        {
            get
            {
                lock (connectionLock)
                {
                    // Open only when a serializer exists and also reports its own connection as
                    // open.
                    return connection != null && connection.ConnectionOpen;
                }
            }
        }

        public virtual void Show(string indent)
        {
            lock (connectionLock)
            {
                // A null description prints a placeholder instead of failing, since it is cleared
                // on close.
                Console.WriteLine(indent + "FTDI Description: " + (ftdiDescription ?? "No description. Not Connected?"));
                Console.WriteLine($"{indent}Updating Firmware: {updatingFirmware}");
                if (connection == null)
                {
                    Console.WriteLine(indent + "Connection: Connection NULL.");
                    return;
                }
                Console.WriteLine(indent + "Connection:");
                connection.Show(indent + "  ");
            }
        }

        internal void CloseConnection()
        {
            lock (connectionLock)
            {
                // A second close is logged as an error and otherwise ignored.
                if (connection == null)
                {
                    UISource.TraceEvent(TraceEventType.Error, 0, "CloseConnection: Asked to close already closed card.");
                    return;
                }
                UISource.TraceEvent(TraceEventType.Information, 0, "CloseConnection: Closing connection {0}", connection.DeviceCommunication.Identifier);
                connection.Close();
                // Clearing both fields makes IsConnectionOpen return false and lets Show report
                // the card as not connected.
                connection = null;
                ftdiDescription = null;
            }
        }

        internal string SearchDescription
        {
            get { return searchDescription; }
        }
    }
}
