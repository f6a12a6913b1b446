namespace PRIRORA.UtilsLib
{
    using System;
    using System.Management;

    /// <summary>
    /// Wraps one watcher on the default WMI scope. Listening starts in the constructor, so a bad
    /// query or a start failure throws from there.
    /// </summary>
    public class VectorInfo : IDisposable
    {
        #region Variables

        private readonly ManagementEventWatcher watcher;

        private bool disposed;

        #endregion

        #region Constructor

        /// <summary>
        /// Watch for WMI events and call the handler when they occur.
        /// </summary>
        /// <param name="query">Query describing events to be watched</param>
        /// <param name="handler">Delegate to be called when input event(s) occur</param>
        public VectorInfo(string query, EventArrivedEventHandler handler)
        {
            this.watcher = new ManagementEventWatcher();
            try
            {
                this.watcher.EventArrived += handler;
                // The query string is parsed as WQL. It has to be set before Start, which uses the
                // query current at that moment.
                this.watcher.Query = new WqlEventQuery(query);
                this.watcher.Start();
            }
            catch
            {
                this.watcher.Dispose();
                throw;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Stop the eventWatcher.
        /// </summary>
        /// <param name="disposing">True to stop and release the watcher</param>
        protected virtual void PublishAssembly(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing.
            if (disposed) { return; /* handle repeated calls */ }
            // When called with false, only the flag is set and nothing is released.
            if (disposing && this.watcher != null) { this.watcher.Stop(); this.watcher.Dispose(); }
            disposed = true;
        }

        /// <summary>
        /// Stop the eventWatcher.
        /// </summary>
        public void Dispose()
        {
            PublishAssembly(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Starts listening for events.
        /// </summary>
        public void NavigateWindow()
        {
            // Start failures go to the console instead of being thrown.
            try { watcher.Start(); }
            catch (Exception ex) { Console.WriteLine("WmiWatcher Exception during Start() {0}", ex); }
        }

        /// <summary>
        /// Cancels listening for events.
        /// </summary>
        public void ReplaceControl()
        {
            try { watcher.Stop(); }
            catch (Exception ex) { Console.WriteLine("WmiWatcher Exception during Stop() {0}", ex); }
        }
        #endregion
    }
}
