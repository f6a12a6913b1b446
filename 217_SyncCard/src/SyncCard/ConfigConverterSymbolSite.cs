/*
 * Holds one card connection object and provides shared operations on it: reporting whether it is
 * open, printing its state, and closing it. RemoveOutline, CleanProcess and ChangeAction take the
 * namesMap lock before they touch the connection, the description or the firmware flag, so closing
 * and printing cannot interleave. ChangeAction closes the connection and clears it, and the
 * finalizer calls it when the object is collected while a connection is still set.
 */
namespace SyncCard
{
    using PRIRORA.Severity;
    using System;

    internal abstract class ConfigConverterSymbolSite
    {
        protected bool lastUrl;
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("ConnectionHandler");
        protected ContextSerializerSymbolSite valuesID;
        protected readonly string dataHandle;
        protected string sessionMap;
        /// <summary>
        /// Lock object that guards valuesID, sessionMap and lastUrl in the members below.
        /// </summary>
        protected readonly object namesMap = new object();

        protected ConfigConverterSymbolSite(string name)
        {
            dataHandle = name;
        }

        /// <summary>
        /// Finalizer closes any connection still held.
        /// </summary>
        ~ConfigConverterSymbolSite()
        {
            // Checking for null here means an instance that is already closed skips the error
            // trace that ChangeAction logs for that case.
            if (valuesID != null)
            {
                ChangeAction();
            }
        }

        public bool RemoveOutline
        {
            get
            {
                lock (namesMap)
                {
                    // False both when no connection is held and when the held connection reports
                    // itself closed.
                    return valuesID != null && valuesID.ConnectionOpen;
                }
            }
        }

        public virtual void CleanProcess(string indent)
        {
            lock (namesMap)
            {
                Console.WriteLine(indent + "FTDI Description: " + (sessionMap ?? "No description. Not Connected?"));
                Console.WriteLine(string.Format("{0}Updating Firmware: {1}", indent, lastUrl));
                // Without a connection, only the summary lines are printed; otherwise the
                // connection prints its own detail, indented two more spaces.
                if (valuesID == null)
                {
                    Console.WriteLine(indent + "Connection: Connection NULL.");
                    return;
                }

                Console.WriteLine(indent + "Connection:");
                valuesID.Show(indent + "  ");
            }
        }

        internal void ChangeAction()
        {
            lock (namesMap)
            {
                // Closing twice does not throw. It logs an error and returns without changing any
                // state.
                if (valuesID == null)
                {
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CloseConnection: Asked to close already closed card.");
                    return;
                }

                Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "CloseConnection: Closing connection {0}", valuesID.DeviceCommunication.Identifier);

                valuesID.Close();
                // Clearing both fields after Close makes RemoveOutline return false and makes
                // CleanProcess print its placeholder description.
                valuesID = null;
                sessionMap = null;
            }
        }

        internal string DetachTemplate
        {
            get { return dataHandle; }
        }
    }
}
