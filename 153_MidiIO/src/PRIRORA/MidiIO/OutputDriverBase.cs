/*
 * Sends MIDI messages from summed sources to hardware and re-raises each one as an event. The
 * constructor creates a MidiSourceSummer and subscribes to its DetectedActivity. Each summed
 * activity goes first to the subclass's SendMessageToHardware and then out through
 * DetectedMessage. The event accessors update the handler list with a lock-free compare-and-swap
 * loop. Dispose undoes the subscription, disposes the summer and clears the property.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using System.Threading;

namespace PRIRORA.MidiIO
{
    #region MidiDestinationPortInterface

    public interface IMidiDest : ITriggerSignalDest<IMidiSource, MidiInputEventArgs>
    {
        event EventHandler<MidiInputEventArgs> DetectedMessage;
    } 

    #endregion

    /// <summary>
    /// Baseclass for All Midi Output Drivers
    /// </summary>
    public abstract class OutputDriverBase : IDisposable, IMidiDest
    {
        #region Fields

        protected readonly SeverityTraceSource Trace;

        private readonly int _index;

        private EventHandler<MidiInputEventArgs> _detectedMessage; 
        #endregion

        #region Ctor
        protected OutputDriverBase(int index, SeverityTraceSource trace)
        {
            _index = index;
            Trace = trace;
            SourceSummer = new MidiSourceSummer();
            // This subscription is removed again in Dispose, so both places must change together.
            SourceSummer.DetectedActivity += HandleSummedActivity;
        }

        #endregion

        #region Properties

        public SourceSummer<IMidiSource, MidiInputEventArgs> SourceSummer { get; private set; }

        #endregion

        #region MessageTrigger

        public event EventHandler<MidiInputEventArgs> DetectedMessage
        {
            add
            {
                // The current handler list is read once here; the loop retries whenever another
                // thread changed the field in the meantime.
                EventHandler<MidiInputEventArgs> eventHandler = _detectedMessage;
                EventHandler<MidiInputEventArgs> comparand;
                do
                {
                    comparand = eventHandler;
                    EventHandler<MidiInputEventArgs> value2 = (EventHandler<MidiInputEventArgs>)Delegate.Combine(comparand, value);
                    // The swap succeeds only if the field still holds comparand; otherwise the
                    // returned value becomes the new starting point, so concurrent subscribers are
                    // not lost.
                    eventHandler = Interlocked.CompareExchange<EventHandler<MidiInputEventArgs>>(ref _detectedMessage, value2, comparand);
                }
                while (eventHandler != comparand);
            }
            remove
            {
                EventHandler<MidiInputEventArgs> eventHandler = _detectedMessage;
                EventHandler<MidiInputEventArgs> comparand;
                do
                {
                    comparand = eventHandler;
                    // Removal uses the same retry loop, so a concurrent add or remove cannot
                    // overwrite this change.
                    EventHandler<MidiInputEventArgs> value2 = (EventHandler<MidiInputEventArgs>)Delegate.Remove(comparand, value);
                    eventHandler = Interlocked.CompareExchange<EventHandler<MidiInputEventArgs>>(ref _detectedMessage, value2, comparand);
                }
                while (eventHandler != comparand);
            }
        }

        protected void OnDetectedMessage(MidiInputEventArgs e)
        {
            // The local copy keeps a concurrent unsubscribe from making the field null between the
            // check and the call.
            var handler = _detectedMessage;
            handler?.Invoke(this, e);
        }

        private void HandleSummedActivity(object sender, LegActivityEventArgs<MidiInputEventArgs> e)
        {
            // Data is cast with as, so a payload that is not a MidiMessage reaches
            // SendMessageToHardware as null. The hardware send happens before listeners are told.
            SendMessageToHardware(e.Activity.Data as MidiMessage);
            OnDetectedMessage(e.Activity);
        }
        #endregion

        #region ITracedTriggeredDestination

        int IIndexed<int>.Index => _index;

        string IRoutable.RouteName => "Output";

        NetworkTypes.RoutingAssignerArgs.RoutingPoint IRoutable.RoutingPoint => NetworkTypes.RoutingAssignerArgs.RoutingPoint.MidiOutputDriver;
        #endregion

        #region SendMessage

        protected abstract void SendMessageToHardware(MidiMessage midiMessage);

        #endregion

        #region Disposable Pattern

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool canDisposeManagedResources)
        {
            // With false, this base class releases nothing.
            if (canDisposeManagedResources)
            {
                var instanceToDispose = SourceSummer;
                if (instanceToDispose != null)
                {
                    instanceToDispose.DetectedActivity -= HandleSummedActivity;
                    instanceToDispose.Dispose();
                }
                // After disposal SourceSummer reads as null.
                SourceSummer = null;
            }
        }

        #endregion

    }
}
