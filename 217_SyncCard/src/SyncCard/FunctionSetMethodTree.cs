/*
 * An abstract base that holds one connection (messageCount), its description (rootOptions) and an
 * updating-firmware flag, with all access guarded by one lock object. The directory given to the
 * constructor is kept read-only and returned by GenerateDirectory. DetachTextFile reports whether
 * a connection is set and open, ReplaceDomain prints the current state, and DetachVector closes
 * the connection and clears both references. The finalizer calls DetachVector only while a
 * connection is still set.
 */
using System;

namespace SyncCard
{
    abstract class FunctionSetMethodTree
    {
        /// <summary>
        /// DetachTextFile, ReplaceDomain and DetachVector all lock this object, so reading
        /// messageCount never interleaves with its clearing.
        /// </summary>
        protected readonly object keywordsList = new object();
        protected readonly string addressInitialized;

        protected bool childUserData;
        protected ClientManagerMethodTree messageCount;
        protected string rootOptions;

        protected FunctionSetMethodTree(string directory)
        {
            this.addressInitialized = directory;
        }

        static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("ConnectionHandler");

        /// <summary>
        /// The finalizer closes a still-open connection.
        /// </summary>
        ~FunctionSetMethodTree()
        {
            // Skipping the call when the connection is null keeps finalization of a
            // never-connected or already-closed instance from logging the "already closed" error.
            if (messageCount != null)
            {
                DetachVector();
            }
        }

        public bool DetachTextFile
        {
            get
            {
                lock (keywordsList)
                {
                    // The null check comes first, so a cleared connection yields false instead of
                    // a dereference.
                    return messageCount != null && messageCount.ConnectionOpen;
                }
            }
        }

        public virtual void ReplaceDomain(string prefix)
        {
            // The description, the null check and Show run under the same lock as DetachVector,
            // so the connection cannot be closed midway through printing it.
            lock (keywordsList)
            {
                // rootOptions is null before a description is assigned and after DetachVector, and
                // then the fallback text is printed.
                Console.WriteLine(prefix + "FTDI Description: " + (rootOptions ?? "No description. Not Connected?"));

                Console.WriteLine(
                    string.Format("{0}Updating Firmware: {1}", prefix, childUserData));

                if (messageCount == null)
                {
                    Console.WriteLine(prefix + "Connection: Connection NULL.");
                    return;
                }

                Console.WriteLine(prefix + "Connection:");
                messageCount.Show(prefix + "  ");
            }
        }

        internal void DetachVector()
        {
            lock (keywordsList)
            {
                // A second close is tolerated: it logs an error and returns without changing any
                // state.
                if (messageCount == null)
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "CloseConnection: Asked to close already closed card.");
                    return;
                }

                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    "CloseConnection: Closing connection {0}", messageCount.DeviceCommunication.Identifier);

                // The connection is closed before the references are cleared, and rootOptions is
                // reset too, so ReplaceDomain afterwards prints its "No description" fallback.
                messageCount.Close();
                messageCount = null;
                rootOptions = null;
            }
        }

        internal string GenerateDirectory
        {
            get { return addressInitialized; }
        }
    }
}
