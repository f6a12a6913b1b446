namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.WelveZo.Device;
    using PRIRORA.UtilsLib;

    /// <summary>
    ///   Utility class that re-synchronises Components with the Device when they are "unsynchronised" with
    ///   their state. The state Buffering is started while the Components are Synchronised.
    /// </summary>
    internal sealed class ComponentSynchroniser : TraceContextDisposable, ISynchronises
    {
        #region Constructors and Destructors

        /// <summary>
        ///   Initializes a new instance of the <see cref="ComponentSynchroniser" /> class.
        /// </summary>
        internal ComponentSynchroniser(
            ILooksUpComponents componentLookup,
            IBuffersTxComponentStates stateBuffering)
        {
            this.componentLookup = componentLookup;
            this.stateBuffering = stateBuffering;
        }

        #endregion

        #region Properties

        /// <summary>
        ///   Returns the list of Components that are not synchronised.
        /// </summary>
        private System.Collections.Generic.IEnumerable<RenraTroDeviceComponent> UnsynchronisedComponents
        {
            get
            {
                // The array is taken from a copy of the lookup dictionary, so components added or
                // removed later do not change a result already returned.
                return
                    this.componentLookup.ComponentsById.Values.Where(component => !component.StateIsSynchronised)
                        .ToArray();
            }
        }

        #endregion

        #region Implemented Interfaces

        #region ISynchronises

        /// <summary>
        ///   Gets a value indicating whether all the Components are Synchronised or not.
        /// </summary>
        public bool IsSynchronised
        {
            get
            {
                // Any call here builds a fresh array, so the answer reflects the components at the
                // moment of the call.
                return !this.UnsynchronisedComponents.Any();
            }
        }

        /// <summary>
        ///   Synchronises the state of every Component that is not synchronised.
        /// </summary>
        /// <returns>
        ///   A value indicating whether any Synchronisation was necessary.
        /// </returns>
        public bool Synchronise()
        {
            // Unsynchronised components are read once, so the count traced and the components
            // synchronised are the same set.
            var arguments = this.UnsynchronisedComponents.ToArray();
            if (arguments.Length == 0)
            {
                // Nothing was out of step, so buffering is never started and false tells the
                // caller no work was done.
                return false;
            }

            this.SynchroniseComponents(arguments);
            return true;
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Synchronises the specified Components while the state Buffering is started.
        /// </summary>
        /// <param name="components">The Components to synchronise.</param>
        private void SynchroniseComponents(RenraTroDeviceComponent[] components)
        {
            this.TraceEvent(
                TraceEventType.Verbose,
                "Synchronising {0} unsynchronised components.",
                components.Length);
            // This instance is the token for the buffering session, and the same token must be
            // given to StopBuffering.
            this.stateBuffering.StartBuffering(this);
            try
            {
                foreach (var i in components)
                {
                    i.SynchroniseState();
                }
            }
            finally
            {
                // Stopping in finally keeps the buffering session from staying open when a
                // component throws while synchronising.
                this.stateBuffering.StopBuffering(this);
            }
        }

        /// <summary>
        ///   Removes all outside references set along with the Performance Context.
        /// </summary>
        /// <param name="disposing">
        ///   A value indicating whether the Object is being disposed or is in the process of
        ///   being finalised.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Only references are dropped; the lookup and buffering services are not
                    // disposed here, as this class does not own them.
                    this.componentLookup = null;
                    this.stateBuffering = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion

        #region Other Members

        /// <summary>
        ///   The Component Lookup Service upon whose data this class is operating.
        /// </summary>
        private ILooksUpComponents componentLookup;

        /// <summary>
        ///   The Component States Buffering Service that buffers the states while synchronising.
        /// </summary>
        private IBuffersTxComponentStates stateBuffering;

        #endregion
    }
}
