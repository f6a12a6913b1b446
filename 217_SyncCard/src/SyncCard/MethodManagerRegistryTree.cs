/*
 * Holds one card connection in rootWrapper, guarded by a per-instance lock that the connected
 * check, the status dump and the close path each take. The constructor fixes an identifier string
 * that is exposed read-only. Closing traces the event, calls RebuildImage on the connection and
 * clears the field, so a second close only logs an error. The finalizer runs the same close while
 * a connection is still set.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using System.Linq;
using PRIRORA.Severity;
using System.Diagnostics;

namespace SyncCard
{
    public abstract class MethodManagerRegistryTree : EmulatorServiceRegistryTree
    {
        /// <summary>
        /// Printed as the "Updating Firmware" value in the status dump.
        /// </summary>
        protected bool firstQueryAndcancelInitialized;

        protected PRIRORA.SerialFramework.ToolboxHelperRegistryTree rootWrapper;

        /// <summary>
        /// Printed as the FTDI description in the status dump.
        /// </summary>
        protected string propStoreHeaderAndcancelInitialized;
        
        protected readonly string queryHandleAndcancelInitialized;

        /// <summary>
        /// Readonly and created per instance, so every lock on it in this class uses the same
        /// object for the object's lifetime.
        /// </summary>
        protected readonly object dataListAndcancelInitialized = new object();

        protected MethodManagerRegistryTree(string urlList)
        {
            queryHandleAndcancelInitialized = urlList;

        }

        /// <summary>
        /// Static, so all instances share one source; SourceLevels.All lets the verbose close
        /// message through.
        /// </summary>
        static readonly SeverityTraceSource userDataID = new SeverityTraceSource("MultiFormatIoCard", SourceLevels.All, true, false);	// IO card user friendly message traces
        #region Destructor

        /// <summary>
        /// The null check here takes no lock, but FindMenuAndTestStream checks again under the lock
        /// before closing.
        /// </summary>
        ~MethodManagerRegistryTree()
        {
            if (rootWrapper != null)
            {
                FindMenuAndTestStream();
            }
        }

        #endregion

        public bool FreeGroupAndTestStream
        {
            get
            {
                lock (dataListAndcancelInitialized)
                {
                    return rootWrapper != null;
                }
            }
        }

        public virtual void ResolveDirectoryAndTestStream(string urlList)
        {
            lock (dataListAndcancelInitialized)
            {
                System.Console.WriteLine(urlList + "FTDI Description: " +  propStoreHeaderAndcancelInitialized);
                System.Console.WriteLine(urlList + "Updating Firmware: " + firstQueryAndcancelInitialized);

                if (rootWrapper==null)
                {
                    System.Console.WriteLine(urlList + "Connection: NOT CONNECTED");
                }
                else
                {
                    System.Console.WriteLine(urlList+"Connection:");
                    // Nested output is indented two more spaces, so a prefix of "  " becomes "
                    // " for the connection's own lines.
                    rootWrapper.ResolveDockingPane(urlList + "  ");       
                }
            }
        }

        /// <summary>
        /// Prints each flag with a one-based index: prefix "&gt; " with {true, false} gives "&gt;
        /// [1]: True" and "&gt; [2]: False"; an empty array prints nothing.
        /// </summary>
        protected static void InsertEmulatorAndTestStream(string urlList, bool[] cancelInitialized)
        {
            for (int programContext = 0; programContext < cancelInitialized.Length;
                 programContext++)
            {
                System.Console.WriteLine(urlList + "[" + (programContext + 1) +"]: "+ cancelInitialized[programContext]);
            }
        }

        internal virtual void FindMenuAndTestStream()
        {
            lock (dataListAndcancelInitialized)
            {
                // A repeated close is not an exception; it logs an error and returns without
                // touching anything.
                if (rootWrapper == null)
                {
                    userDataID.TraceEvent(TraceEventType.Error, 0, 
                        "CloseConnection: Asked to close already closed card.");
                    return;
                }
                
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(
                    TraceEventType.Information, 0, "CloseConnection: Closing connection {0}",
                    rootWrapper.CheckMenuItem);
                userDataID.TraceEvent(TraceEventType.Verbose, 0, 
                    "CloseConnection: Closing connection {0}", rootWrapper.CheckMenuItem);

                // Release and clear both happen inside the lock, so FreeGroupAndTestStream cannot
                // report a released wrapper as connected; if RebuildImage throws, the field stays
                // set.
                rootWrapper.RebuildImage();
                rootWrapper = null;
            }
        }

        internal string FreeOptionsAndTestStream
        {
            get { return queryHandleAndcancelInitialized; }
        }
    }
}
