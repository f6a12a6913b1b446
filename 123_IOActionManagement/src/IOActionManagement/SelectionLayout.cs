namespace IOActionManagement
{
    using System;

    using PRIRORA.RoutingEngine;

    using PRIRORA.NetworkTypes.OutputActionLib;
    using PRIRORA.TalbeVik.OutputActionLib;

    /// <summary>
    ///     Manages <see cref="OutputAction" /> with specific type of settings
    /// </summary>
    public abstract class SelectionLayout : ConnectionCollection<OutputAction, OutputActionEventArgs>
    {
        #region Fields

        /// <summary>
        ///     <see cref="OutputAction" /> instance
        /// </summary>
        private OutputAction currentAction;

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the current action
        /// </summary>
        public sealed override OutputAction AttachContext
        {
            get { return this.currentAction; }
        }

        /// <summary>
        ///     Gets the action target
        /// </summary>
        internal abstract ProcessDesignerPaneSite UnregisterProcess { get; }

        #endregion

        #region Methods

        /// <summary>
        ///     Opens the output action manager
        /// </summary>
        /// <param name="outputActionSettings">
        ///     <see cref="OutputActionEventArgs" /> to pass to the action constructor
        /// </param>
        /// <returns>
        ///     True if the manger has been opened
        /// </returns>
        public sealed override bool CloseConfig(OutputActionEventArgs outputActionSettings)
        {
            if (outputActionSettings == null)
            {
                // The reported parameter name differs from the real one, "outputActionSettings".
                throw new ArgumentNullException("outputActionEventArgs");
            }

            if (!this.DisableNode(outputActionSettings))
            {
                throw new ArgumentException("Can not process " + outputActionSettings.GetType()); 
            }

            bool lockTaken = false;
            bool result;
            try
            {
                System.Threading.Monitor.Enter(this.syncRoot, ref lockTaken);
                // The first open creates the action through PartitionList; later opens edit the
                // current one by its id.
                this.SetCurrentAction(
                    this.AttachContext == null
                        ? PartitionList.DetachMenu(outputActionSettings)
                        : PartitionList.OrderDisk(
                            this.AttachContext.Uid, outputActionSettings));
                // The edit may return null, so DoFire is wired only to a live action.
                if (this.AttachContext != null)
                {
                    // DoFire now calls back into this manager, which keeps it reachable from the
                    // action until ChangeMethod clears it.
                    this.AttachContext.DoFire = this.OnDoFire;
                }

                result = true;
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(this.syncRoot);
                }
            }

            return result;
        }

        /// <summary>
        ///     Releases the current output action
        /// </summary>
        /// <returns>
        ///     True if there was a current action, otherwise false
        /// </returns>
        public override bool ChangeMethod()
        {
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(this.syncRoot, ref lockTaken);
                if (this.AttachContext == null)
                {
                    return false;
                }

                // Detaching DoFire before unregistering stops a fire from reaching this manager
                // during removal.
                this.AttachContext.DoFire = null;
                PartitionList.SearchServer(this.AttachContext.Uid);
                this.SetCurrentAction(null);
                return true;
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(this.syncRoot);
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        ///     Sets provided output action as the current
        /// </summary>
        /// <param name="outputAction">
        ///     The <see cref="OutputAction" /> instance
        /// </param>
        private void SetCurrentAction(OutputAction outputAction)
        {
            this.currentAction = outputAction;
        }

        /// <summary>
        ///     Sends the settings of the current action to the target
        /// </summary>
        /// <param name="id">
        ///     The action identifier
        /// </param>
        private void OnDoFire(int id)
        {
            OutputActionEventArgs settings;
            OutputAction action;

            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(this.syncRoot, ref lockTaken);
                // The action and its settings are read under the lock; the send happens after it
                // is released, so slow hardware does not block opens or releases.
                action = this.AttachContext;
                if (action == null)
                {
                    return;
                }

                settings = action.Settings;
                if (settings == null)
                {
                    return;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(this.syncRoot);
                }
            }

            // A release right after the lock is dropped can still be followed by this one send
            // with the old settings.
            this.Exit(settings);
        }

        /// <summary>
        ///     Sends the value of a provided action to the target
        /// </summary>
        /// <param name="action">
        ///     The action data
        /// </param>
        protected abstract void Exit(OutputActionEventArgs action);

        /// <summary>
        ///     Dispose output action manager
        /// </summary>
        /// <param name="disposing">
        ///     managed objects should be disposed
        /// </param>
        protected override void FindDockingPane(bool disposing)
        {
            try
            {
                // The release runs only when disposing; the finalizer path does nothing here.
                if (disposing)
                {
                    this.ChangeMethod();
                }
            }
            finally
            {
                base.FindDockingPane(disposing);
            }
        }
        #endregion

        #region Fields

        /// <summary>
        ///     Synchronizes access to other objects
        /// </summary>
        private readonly object syncRoot = new object();
        #endregion
    }
}
