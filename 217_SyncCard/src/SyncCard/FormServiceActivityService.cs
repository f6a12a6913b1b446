/*
 * Base class that owns a single connection, held in userDataCount and guarded by the
 * dataCollection lock, together with a name given at construction. ListActivity reports whether
 * that connection is open. PublishContext writes the description, update flag and connection
 * details to the console. BuildAddin closes the connection and clears it and the description. The
 * finalizer calls BuildAddin when a connection is still set, and subclasses are left to assign the
 * protected fields.
 */
using System;

using PRIRORA.Severity;

namespace SyncCard
{
    internal abstract  class FormServiceActivityService
    {
        /// <summary>
        /// Lock object taken by ListActivity, PublishContext and BuildAddin around every access to
        /// the connection fields.
        /// </summary>
        protected readonly object dataCollection = new object();
        /// <summary>
        /// Only read here, where it is printed as "Updating Firmware".
        /// </summary>
        protected bool generatorHandle = false;
        protected NetworkOptionsActivityService userDataCount;
        protected readonly string childFilter;
        /// <summary>
        /// Printed as the FTDI description; BuildAddin resets it to null when the connection
        /// closes.
        /// </summary>
        protected string previousNode;

        protected FormServiceActivityService(string name)
        {
            childFilter = name;
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ConnectionHandler");

        /// <summary>
        /// The finalizer closes any connection still open.
        /// </summary>
        ~FormServiceActivityService()
        {
            if (userDataCount != null)
            {
                // The null check is made without the lock; BuildAddin then takes the lock and
                // checks again before closing.
                BuildAddin();
            }
        }

        public bool ListActivity
        {
            get
            {
                lock (dataCollection)
                {
                    // Both a null connection and one that reports closed give false.
                    return userDataCount != null && userDataCount.ConnectionOpen();
                }
            }
        }

        public virtual void PublishContext(string indent)
        {
            lock (dataCollection)
            {
                // A null description prints a placeholder instead of an empty value.
                Console.WriteLine(string.Format("{0}FTDI Description: {1}", indent, previousNode ?? "No description. Not Connected?"));
                Console.WriteLine(string.Format("{0}Updating Firmware: {1}", indent, generatorHandle));

                if (userDataCount == null)
                {
                    Console.WriteLine(string.Format("{0}Connection: Connection NULL.", indent));

                    return;
                }

                Console.WriteLine(string.Format("{0}Connection:", indent));

                // Connection details are indented two spaces further than the lines above them.
                userDataCount.Show(indent + "  ");
            }
        }

        internal void BuildAddin()
        {
            lock (dataCollection)
            {
                // Closing an already closed or never opened connection is logged as an error and
                // does nothing else.
                if (userDataCount == null)
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "CloseConnection: Asked to close already closed card.");

                    return;
                }

                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "CloseConnection: Closing connection {0}",
                    userDataCount.Serial);

                userDataCount.Close();
                // Clearing the field after Close makes ListActivity return false and makes a
                // second close a logged no-op.
                userDataCount = null;
                previousNode = null;
            }
        }

        /// <summary>
        /// Returns the name passed to the constructor, unchanged.
        /// </summary>
        internal string DisposeProject => childFilter;
    }
}
