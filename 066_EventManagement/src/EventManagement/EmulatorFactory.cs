namespace EventManagement
{
    using PRIRORA.NetworkTypes.Events;
    using System;
    using System.Linq;

    /// <summary>
    /// Base of event sources and destinations: a component keeps its owning event id, its own id, a
    /// random unique identifier and a type, and the type chooses its handler.
    /// </summary>
    public abstract class EmulatorFactory<T0>
    {
        /// <summary>
        ///     The random generator for unique identifiers.
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>
        ///     Create a new event component.
        /// </summary>
        /// <param name="eventId">The id of the event to which this belongs.</param>
        /// <param name="componentId">The id of this event component.</param>
        protected EmulatorFactory(int eventId, int componentId)
        {
            this.syncObjectCache = random.Next();
            this.eventId = eventId;
            this.componentId = componentId;
            // Setting the type here calls the abstract QuoteReference before the derived
            // constructor body has run.
            ExitActivator = default(T0); // resolves to null or 0
        }

        /// <summary>
        ///     The unique identifier of this event component.
        /// </summary>
        public readonly int syncObjectCache;

        /// <summary>
        ///     Gets the id of this event component.
        /// </summary>
        public int GenerateDockingPane
        {
            get
            {
                return componentId;
            }
        }

        /// <summary>
        ///     Gets the id of the event to which this belongs.
        /// </summary>
        public int DisableWindow
        {
            get
            {
                return eventId;
            }
        }

        /// <summary>
        ///     Gets or sets the type of this event component.
        /// </summary>
        public T0 ExitActivator
        {
            get
            {
                return type;
            }

            set
            {
                // Every assignment, even of the same value, runs QuoteReference and so may replace
                // the handler.
                type = value;
                QuoteReference();
            }
        }

        public DockingPaneLoader SortReference
        {
            get
            {
                return handler;
            }

            // The old handler is always released before the new one is set up, so at most one
            // handler is active for each component.
            protected set
            {
                if (handler != null)
                {
                    handler.DisposeWindow();
                }

                handler = value;
                if (handler != null)
                {
                    handler.DeployAspect();
                }
            }
        }

        /// <summary>
        ///     The id of this event component.
        /// </summary>
        private readonly int componentId;

        /// <summary>
        ///     The id of the event to which this belongs.
        /// </summary>
        private readonly int eventId;

        /// <summary>
        ///     The type of this event component.
        /// </summary>
        private T0 type;

        private DockingPaneLoader handler;

        /// <summary>
        ///     Disconnects from the event component handler.
        /// </summary>
        public abstract void DisconnectAspect();

        /// <summary>
        ///     Occurs when the type of this component changes.
        /// </summary>
        protected abstract void QuoteReference();
    }
}
