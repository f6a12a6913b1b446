/*
 * Abstract base for a card connection: it holds the open connection object, a device description
 * and a firmware-update flag, all guarded by one lock object. CloseDrive reports whether a
 * connection is held, ToggleContext prints the state to the console, and ViewCommand closes the
 * connection and clears the connection and description fields. The finalizer calls ViewCommand
 * when a connection is still held, so a handler that is dropped without closing still releases it.
 * The name passed to the constructor is kept read-only and exposed through DeployActivity.
 */
using System;
using PRIRORA.Severity;
using System.Diagnostics.CodeAnalysis;

namespace SyncCard
{
    // Base class for the connection handler classes 
    internal abstract class ProcessHelperConditionInfo
    {
        #region Member Variables
        /// <summary>
        /// Lock taken by CloseDrive, ToggleContext and ViewCommand, so a close cannot interleave
        /// with a status read or a console dump.
        /// </summary>
        protected readonly Object previousNames = new Object();
        /// <summary>
        /// Printed by ToggleContext as the "Updating Firmware" value.
        /// </summary>
        protected bool lastContainer = false;
        protected readonly String wrapperHeader;

        /// <summary>
        /// Null means not connected; ViewCommand closes it and sets it back to null.
        /// </summary>
        protected AspectInfoConditionInfo filterSet = null;
        protected string timerHeader = null; // Ftdi description.
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "Used in preprocessed files only")]
        private static readonly SeverityTraceSource activeManager = new SeverityTraceSource("ConnectionHandler");
        #endregion Member Variables
        #region Constructors
        protected ProcessHelperConditionInfo(string activeManager) 
        { 
            this.wrapperHeader = activeManager; 
        }

        /// <summary>
        /// The finalizer closes a connection that is still open.
        /// </summary>
        ~ProcessHelperConditionInfo() { if (this.filterSet != null) { this.ViewCommand(); } }
        #endregion


        #region Properties
        public bool CloseDrive
        {
            // Reading under the lock keeps the result consistent with a ViewCommand running on
            // another thread.
            get { lock (this.previousNames) { return this.filterSet != null; } }
        }
        #endregion

        #region Methods
        #region Public

        /// <summary>
        /// Prints connection information to Console.
        /// </summary>
        /// <param name="activeManager">A prefix string for each line written to Console</param>
        public virtual void ToggleContext(string activeManager)
        {
            lock (this.previousNames)
            {
                // A null description prints the fallback text "No description. Not Connected." in
                // its place.
                Console.WriteLine(String.Format("{0}FTDI Description: {1}", activeManager, timerHeader == null ? "No description. Not Connected." : timerHeader));
                Console.WriteLine(String.Format("{0}Updating Firmware: {1}", activeManager, lastContainer));
                if (this.filterSet == null)
                {
                    Console.WriteLine(String.Format("{0}Connection: NOT CONNECTED", activeManager));
                    return;
                }

                Console.WriteLine(String.Format("{0}Connection:", activeManager));
                // Nested connection details are written with the caller's prefix plus two spaces,
                // so they show indented under "Connection:".
                this.filterSet.Show(activeManager + "  ");
            }
        }
        #endregion

        #region Internal
        internal virtual void ViewCommand()
        {
            lock (this.previousNames)
            {
                // A second close only logs an error and returns; it does not throw.
                if (this.filterSet == null)
                {
                    activeManager.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CloseConnection: Asked to close already closed card.");
                    return;
                }
                activeManager.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "CloseConnection: Closing connection {0}", this.filterSet.Serial);
                // The connection is closed before the fields are cleared; afterwards CloseDrive
                // returns false and the description reads as not connected.
                this.filterSet.Close();
                this.filterSet = null;
                this.timerHeader = null;
            }
        }
        #endregion
        #endregion Methods

        #region Properties
        internal /*String*/ string DeployActivity
        {
            get
            {
                return this.wrapperHeader;
            }
        }
        #endregion Properties
    } 
}
