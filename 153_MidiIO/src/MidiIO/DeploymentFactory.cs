/*
 * Implements a numbered MIDI input endpoint that passes routed data straight on. The constructor
 * creates a GroupLayout filter stage, exposes it as SourceSummer and subscribes RemoveTimer to the
 * stage's sessionPosition event. Each activity that arrives there is rewrapped in a new MemoryList
 * and raised through the line event. CheckToolbox undoes that wiring on dispose. The endpoint
 * reports its name as "Input" followed by the base AttachPackage value.
 */
namespace MidiIO
{
    using PRIRORA.RoutingEngine;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.MidiLib;

    using System;
    using System.Threading;

    /// <summary>
    /// A numbered MIDI input that passes on the MIDI data routed to it.
    /// </summary>
    public class DeploymentFactory : TreeNodeLoaderPaneSite, ComponentConverter
    {
        #region MidiOutput constants

        public const int cancelCollection = 1;

        #endregion

        #region MidiOutput methods

        /// <summary>
        /// Creates a new <see cref="DeploymentFactory"/>.
        /// </summary>
        /// <param name="identifier">The number of this input.</param>
        public DeploymentFactory(int identifier)
            : base(identifier, DeploymentFactory.cancelCollection)
        {
            // Initialize object members
            this.SourceSummer = new GroupLayout();
            // Without this subscription, data reaching the stage would never surface on line.
            // CheckToolbox removes the subscription again.
            this.SourceSummer.sessionPosition += this.RemoveTimer;
        }

        #endregion

        #region Private fields

        private EventHandler<MemoryList> lineHandlers;
        /// <summary>
        /// Backing field of SourceSummer; it becomes null once CheckToolbox runs with true.
        /// </summary>
        private MenuStreamPaneSite<TextFileEventArgs, MemoryList> nextFilter;

        #endregion

        #region Private methods

        private void TestQueue(MemoryList childHandler)
        {
            // Reading the field into a local guards against a handler being removed on another
            // thread between the check and the call.
            EventHandler<MemoryList> handler = this.lineHandlers;
            if (handler != null)
                handler(this, childHandler);
        }

        private void RemoveTimer(object childHandler, PluginResolverPaneSite<MemoryList> sessionPosition)
        {
            // The data is wrapped again rather than passing Activity on, so it goes through
            // MemoryList's constructor a second time, where a zero-velocity note-on becomes a
            // note-off.
            TestQueue(
                    new MemoryList(sessionPosition.Activity.Data as MidiMessage)
                );
        }

        #endregion

        #region MidiOutput overrides

        /// <summary>
        /// Releases the resources used by this instance.
        /// </summary>
        protected override void CheckToolbox(bool childHandler)
        {
            // The finally block runs the base cleanup on both the dispose path and the finalizer
            // path, including the early return when childHandler is false.
            try
            {
                // In case of dispose call,
                // remove event handlers.
                if (!childHandler)
                    return;
                // On dispose, the handler is detached before the stage is disposed. The property
                // is then cleared, so a second call finds null and skips both steps.
                MenuStreamPaneSite<TextFileEventArgs, MemoryList> outputFilter = this.SourceSummer;
                if (outputFilter != null)
                {
                    outputFilter.sessionPosition -= this.RemoveTimer;
                    outputFilter.Dispose();
                }
                this.SourceSummer = null;
            }
            finally
            {
                // Always call base, also when returning early.
                base.CheckToolbox(childHandler);
            }
        }

        #endregion

        #region ComponentConverter Members

        string MemoryPaneSite.PublishServer
        {
            get
            {
                return "Input " + base.AttachPackage;
            }
        }

        /// <summary>
        /// Public here, unlike the explicit PublishServer, so callers can read the Input routing
        /// point without casting to the interface.
        /// </summary>
        public RoutingAssignerArgs.RoutingPoint NavigateProcess
        {
            get
            {
                return RoutingAssignerArgs.RoutingPoint.Input;
            }
        }

        public MenuStreamPaneSite<TextFileEventArgs, MemoryList> SourceSummer
        {
            get
            {
                return this.nextFilter;
            }
            private set
            {
                this.nextFilter = value;
            }
        }

        /// <summary>
        /// Add and remove use the same compare-and-retry loop as the other events: rebuild from the
        /// delegate last seen, and retry when another thread swapped the field in between.
        /// </summary>
        public event EventHandler<MemoryList> line
        {
            add
            {
                EventHandler<MemoryList> eventHandler = this.lineHandlers;
                EventHandler<MemoryList> previousValue;
                do
                {
                    previousValue = eventHandler;
                    EventHandler<MemoryList> desiredValue = (EventHandler<MemoryList>)Delegate.Combine(previousValue, value);
                    eventHandler = Interlocked.CompareExchange(ref this.lineHandlers, desiredValue, previousValue);
                }
                while (eventHandler != previousValue);
            }
            remove
            {
                EventHandler<MemoryList> eventHandler = this.lineHandlers;
                EventHandler<MemoryList> previousValue;
                do
                {
                    previousValue = eventHandler;
                    EventHandler<MemoryList> desiredValue = (EventHandler<MemoryList>)Delegate.Remove(previousValue, value);
                    eventHandler = Interlocked.CompareExchange(ref this.lineHandlers, desiredValue, previousValue);
                }
                while (eventHandler != previousValue);
            }
        }
        #endregion
    }
}
