namespace IOActionManagement
{
    using System;

    using PRIRORA.RoutingEngine;

    using PRIRORA.NetworkTypes.InputActionLib;
    using PRIRORA.TalbeVik.InputActionLib;

    /// <summary>
    ///     Manages <see cref="InputAction" /> with specific type of settings
    /// </summary>
    public abstract class ImageEventArgs : ConnectionCollection<InputAction, InputActionEventArgs>
    {
        #region Fields

        /// <summary>
        ///     <see cref="InputAction" />
        /// </summary>
        private PRIRORA.TalbeVik.InputActionLib.InputAction currentAction;

        /// <summary>
        ///     <see cref="InputAction.FireHandler" /> for new input actions
        /// </summary>
        private PRIRORA.TalbeVik.InputActionLib.InputAction.FireHandler fireHandler;

        /// <summary>
        ///     Synchronizes access to other objects
        /// </summary>
        private readonly object syncRoot = new object();

        #endregion

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImageEventArgs" /> class
        /// </summary>
        /// <param name="fireHandler">
        ///     Callback for new input actions
        /// </param>
        protected ImageEventArgs(InputAction.FireHandler fireHandler)
        {
            // A null handler makes CloseConfig return false and create no action.
            this.FireHandler = fireHandler;
        }
        #endregion

        #region Properties

        /// <summary>
        ///     Gets or sets the callback for new input actions
        /// </summary>
        private InputAction.FireHandler FireHandler
        {
            get { return this.fireHandler; }
            set  { this.fireHandler = value; }
        }

        /// <summary>
        ///     Gets an instance of a class that inherits from
        ///     <see cref="PRIRORA.TalbeVik.InputActionLib.InputAction" />
        /// </summary>
        public sealed override PRIRORA.TalbeVik.InputActionLib.InputAction AttachContext
        {
            get { return this.currentAction; }
        }

        /// <summary>
        ///     Gets the action source
        /// </summary>
        internal abstract PathFactoryPaneSite CleanTextFile { get; }
        #endregion

        #region Public Methods

        /// <summary>
        ///     Sets provided input action as the current
        /// </summary>
        /// <param name="inputAction">
        ///     The <see cref="PRIRORA.TalbeVik.InputActionLib.InputAction" /> instance
        /// </param>
        private void SetCurrentAction(PRIRORA.TalbeVik.InputActionLib.InputAction inputAction)
        {
            this.currentAction = inputAction;
        }

        /// <summary>
        ///     Open the input action manager
        /// </summary>
        /// <param name="inputActionSettings">
        ///     <see cref="InputActionEventArgs" /> to pass to the action constructor
        /// </param>
        /// <returns>
        ///     True if the manger has been opened
        /// </returns>
        public sealed override bool CloseConfig(InputActionEventArgs inputActionSettings)
        {
            if (inputActionSettings == null)
            {
                throw new ArgumentNullException("inputActionSettings");
            }

            // Throws instead of returning false, so a settings type that does not match is treated
            // as a caller error.
            if (!this.DisableNode(inputActionSettings))
            {
                throw new ArgumentException("Can not process " + inputActionSettings.GetType());
            }

            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(this.syncRoot, ref lockTaken);
                // Disposal sets FireHandler to null, so a disposed manager refuses to open.
                if (this.FireHandler == null)
                {
                    return false;
                }

                // The first open registers a new action; later opens edit the existing one in
                // place and keep its id. If the edit finds nothing registered it returns null,
                // which clears the current action.
                this.SetCurrentAction(
                    this.AttachContext == null
                        ? NetworkSet.SearchServer(inputActionSettings, this.FireHandler)
                        : NetworkSet.RebuildStore(
                            this.AttachContext.Uid, inputActionSettings));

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

        /// <summary>
        ///     Releases the current input action under lock
        /// </summary>
        /// <returns>
        ///     True if there was a current action, otherwise false
        /// </returns>
        public override bool ChangeMethod()
        {
            bool lockTaken = false;

            bool result;
            try
            {
                System.Threading.Monitor.Enter(this.syncRoot, ref lockTaken);
                // The lock is held while the action is unregistered, so IncreasePane cannot fire
                // an action that is being removed.
                result = this.ReleaseCurrentAction();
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

        #endregion

        #region Methods

        /// <summary>
        ///     Removes the current input action
        /// </summary>
        /// <remarks>
        ///     Stops the <see cref="PRIRORA.TalbeVik.InputActionLib.InputAction" /> from
        ///     firing input actions
        /// </remarks>
        /// <returns>
        ///     True if the current action was not null
        /// </returns>
        private bool ReleaseCurrentAction()
        {
            if (this.AttachContext == null)
            {
                return false;
            }

            // Unregistering before clearing the field keeps the global registry from holding an
            // action no manager owns.
            NetworkSet.OrderDisk(this.AttachContext.Uid);
            this.SetCurrentAction(null);
            return true;
        }

        /// <summary>
        ///     Handle incoming input data
        /// </summary>
        /// <param name="data">
        ///     input data
        /// </param>
        protected void IncreasePane(InputDataEventArgs data)
        {
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(this.syncRoot, ref lockTaken);
                // Input arriving before an open or after a release is ignored.
                if (this.AttachContext == null)
                {
                    return;
                }

                // Fire runs while the lock is held, so a slow handler blocks opens, releases and
                // further input on this manager.
                if (this.AttachContext.ShouldFire(data.Data))
                {
                    this.AttachContext.Fire(data);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(this.syncRoot);
                }
            }
        }

        /// <summary>
        ///     Dispose input action manager and unsubscribe from events
        /// </summary>
        /// <param name="disposing">
        ///     managed objects should be disposed
        /// </param>
        protected override void FindDockingPane(bool disposing)
        {
            try
            {
                if (!disposing)
                {
                    return;
                }

                bool lockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(this.syncRoot, ref lockTaken);
                    // Clearing the handler first stops any later CloseConfig from re-creating an
                    // action after disposal.
                    this.FireHandler = null;

                    this.ReleaseCurrentAction();
                }
                finally
                {
                    if (lockTaken)
                    {
                        System.Threading.Monitor.Exit(this.syncRoot);
                    }
                }
            }
            finally
            {
                base.FindDockingPane(disposing);
            }
        }
        #endregion
    }
}
