/*
 * Acts as a numbered MIDI output endpoint that turns output actions into MemoryList events.
 * UpdateDockingPane takes a MidiOutputActionEventArgs and wraps its message, or sixteen
 * per-channel copies of it, in MemoryList objects. It hands each one to NavigateResource, which
 * raises activeLine for the current subscribers. The subscriber list lives in activeLineHandlers
 * and is changed without locks. The endpoint reports its name as "Output" followed by the base
 * AttachPackage value, and its routing point as Output.
 */
namespace MidiIO
{
    using PRIRORA.RoutingEngine;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.MidiLib;
    using PRIRORA.NetworkTypes.OutputActionLib;

    using System;
    using System.Threading;

    /// <summary>
    /// Routes MIDI messages to the device.
    /// </summary>
    public class ClientStack : TreeNodeLoaderPaneSite, TextFileEventArgs
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientStack"/> class.
        /// </summary>
        /// <param name="identifier">The identifier of the device.</param>
        public ClientStack(int identifier)
            : base(identifier, ClientStack.cancelCollection)
        {
        }
        #endregion

        #region Private fields
        /// <summary>
        /// Backing delegate for activeLine. It is null while nobody is subscribed and is only ever
        /// replaced as a whole by the compare-exchange loops below.
        /// </summary>
        private EventHandler<MemoryList> activeLineHandlers;

        #endregion
        string MemoryPaneSite.PublishServer
        {
            get
            {
                return "Output " + base.AttachPackage;
            }
        }

        RoutingAssignerArgs.RoutingPoint MemoryPaneSite.NavigateProcess
        {
            get
            {
                return RoutingAssignerArgs.RoutingPoint.Output;
            }
        }

        public event EventHandler<MemoryList> activeLine
        {
            add
            {
                // Lock-free subscribe: build the combined delegate from the value last seen and
                // swap it in only if the field still holds that value. If another thread changed
                // the field in between, CompareExchange returns the newer value and the loop
                // retries with it.
                EventHandler<MemoryList> eventHandler = this.activeLineHandlers;
                EventHandler<MemoryList> previousValue;
                do
                {
                    previousValue = eventHandler;
                    EventHandler<MemoryList> desiredValue
                        = (EventHandler<MemoryList>)Delegate.Combine(previousValue, value);
                    eventHandler
                        = Interlocked.CompareExchange(ref this.activeLineHandlers, desiredValue, previousValue);
                }
                while(eventHandler != previousValue);
            }
            remove
            {
                // Same retry loop as add, using Delegate.Remove. Removing a handler that is not
                // subscribed leaves the list unchanged.
                EventHandler<MemoryList> eventHandler = this.activeLineHandlers;
                EventHandler<MemoryList> previousValue;
                do
                {
                    previousValue = eventHandler;
                    EventHandler<MemoryList> desiredValue = (EventHandler<MemoryList>)Delegate.Remove(previousValue, value);
                    eventHandler = Interlocked.CompareExchange(ref this.activeLineHandlers, desiredValue, previousValue);
                }
                while(eventHandler != previousValue);
            }
        }
        /// <summary>
        /// Triggers the <see cref="activeLine"/> event.
        /// </summary>
        /// <param name="childHandler">The output data accompanying the event.</param>
        private void NavigateResource(MemoryList childHandler)
        {
            // Reading the field into a local first means a concurrent unsubscribe between the null
            // check and the call cannot leave a null delegate to invoke.
            EventHandler<MemoryList> handler = this.activeLineHandlers;
            if (handler != null)
                handler(this, childHandler);
        }

        /// <summary>
        /// Sends the MIDI message of an output action, on all channels if requested.
        /// </summary>
        /// <param name="childHandler">The output action to send.</param>
        public void UpdateDockingPane(MidiOutputActionEventArgs childHandler)
        {
            MidiMessage message = childHandler.Message;
            if(childHandler.SendToAllChannels)
            {
                // Counts channels 0 to 15, so one event is raised per channel, sixteen in all. The
                // byte counter ends the loop when it reaches 16.
                for(byte ch = 0; ch <= 15; ch++)
                {
                    // Each copy is cloned from the previous iteration's copy rather than from the
                    // original message. MemoryList's constructor then turns any zero-velocity
                    // note-on into a note-off.
                    message = message.CloneOnChannel(ch);
                    this.NavigateResource(new MemoryList(message));
                }
            }
            else
               this.NavigateResource(new MemoryList(message));
        }

        #region Constants

        public const int cancelCollection = 1;
        #endregion
    }
}
