namespace IOActionManagement
{
    using System;

    /// <summary>
    ///     Manages actions
    /// </summary>
    /// <typeparam name="TActionContext">
    ///     The type of the action context
    /// </typeparam>
    /// <typeparam name="TActionEventArgs">
    ///     The type of action arguments
    /// </typeparam>
    public abstract class ConnectionCollection<TActionContext, TActionEventArgs> : IDisposable
    {
        #region Public Properties

        /// <summary>
        ///     Gets the connected context
        /// </summary>
        public abstract TActionContext AttachContext { get; }
        #endregion

        #region Public Methods

        /// <summary>
        ///     Opens an action with provided arguments
        /// </summary>
        /// <param name="args">
        ///     The action arguments.
        /// </param>
        /// <returns>
        ///     True if the configuration was opened successfully, otherwise false
        /// </returns>
        public abstract bool CloseConfig(TActionEventArgs args);

        /// <summary>
        ///     Checks whether provided
        ///     <paramref name="args"/> can be processed
        /// </summary>
        /// <param name="args">The action arguments</param>
        /// <returns>True if the <paramref name="args"/> can be processed, otherwise false</returns>
        public abstract bool DisableNode(TActionEventArgs args);

        /// <summary>
        ///     Releases the current action
        /// </summary>
        /// <returns>
        ///     True if the action was released, otherwise false
        /// </returns>
        public abstract bool ChangeMethod();

        #endregion

        #region Methods

        /// <summary>
        ///     Destructor for <see cref="ConnectionCollection{TActionContext, TActionEventArgs}" />
        /// </summary>
        ~ConnectionCollection()
        {
            // The finalizer passes false so overrides skip managed cleanup, because other objects
            // may already be finalized.
            this.FindDockingPane(false);
        }

        /// <summary>
        ///     Release resources
        /// </summary>
        public void Dispose()
        {
            // Dispose may be called more than once; each override clears its fields, so a repeat
            // call finds nothing left to release.
            this.FindDockingPane(true);

            // Finalization is no longer needed once resources have been released explicitly.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     Dispose managed and unmanaged objects
        /// </summary>
        /// <param name="disposing">
        ///     Should dispose all objects
        /// </param>
        protected virtual void FindDockingPane(bool disposing)
        {
        }

        #endregion
    }
}
