/*
 * Acts as a MIDI destination that merges every routed source through its own MidiSourceSummer and
 * re-raises each message as DetectedMessage. The summer is created in the constructor and its
 * DetectedActivity is subscribed at once, so legs the router adds later to SourceSummer feed this
 * destination's event. Disposal unhooks and disposes the summer, then clears the property.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.IO;

using JetBrains.Annotations;

namespace PRIRORA.MidiIO
{
    public class MidiSignalDest : FixedConfigurationIO, IMidiDest
    {
        public const int ComponentCount = 1; //MIDI signal Nominally 1 component

        public MidiSignalDest(int index)
            : base(index, ComponentCount)
        {
            SourceSummer = new MidiSourceSummer();
            SourceSummer.DetectedActivity += SummerDetectedMidiEvent;
        }

        # region General IO Properties

        string IRoutable.RouteName => "Input " + Index;

        /// <summary>
        /// Unlike RouteName this member is public, so RoutingPoint can be read without casting to
        /// IRoutable.
        /// </summary>
        public RoutingPoint RoutingPoint => RoutingPoint.Destination;

        #endregion

        #region IO Signals

        /// <summary>
        /// The combiner which processes incoming MIDI events from its signal feeds, to pass on as a single event
        /// </summary>
        public SourceSummer<IMidiSource, MidiInputEventArgs> SourceSummer
        {
            // Set only in the constructor and reset to null on disposal, so reads after disposal
            // return null.
            get;
            private set;
        }

        private EventHandler<MidiInputEventArgs> _DetectedMessage;

        public event EventHandler<MidiInputEventArgs> DetectedMessage
        {
            add { EventHandler<MidiInputEventArgs> a = _DetectedMessage; EventHandler<MidiInputEventArgs> b; do { b = a; EventHandler<MidiInputEventArgs> c = (EventHandler<MidiInputEventArgs>)Delegate.Combine(b, value); a = System.Threading.Interlocked.CompareExchange(ref _DetectedMessage, c, b); } while ((object)a != (object)b); }
            remove { EventHandler<MidiInputEventArgs> a = _DetectedMessage; EventHandler<MidiInputEventArgs> b; do { b = a; EventHandler<MidiInputEventArgs> c = (EventHandler<MidiInputEventArgs>)Delegate.Remove(b, value); a = System.Threading.Interlocked.CompareExchange(ref _DetectedMessage, c, b); } while ((object)a != (object)b); }
        }

        /// <summary>
        /// Send out event to third party sinks outside of this class
        /// </summary>
        private void OnDetectedMessage([NotNull] MidiInputEventArgs args)
        {
            // The field is copied to a local first, so a concurrent removal of the last handler
            // between the null check and the call cannot cause a null invocation.
            EventHandler<MidiInputEventArgs> handler = _DetectedMessage;
            if (handler == null)
                return;
            handler(this, args);
        }

        private void SummerDetectedMidiEvent(object sender, LegActivityEventArgs<MidiInputEventArgs> e)
        {
            // Rewraps the leg's data in a new MidiInputEventArgs. The cast uses as, so data that
            // is not a MidiMessage reaches the constructor as null.
            OnDetectedMessage(new MidiInputEventArgs(e.Activity.Data as MidiMessage));
        }

        #endregion

        #region IDisposable support

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Returning inside try still runs the finally block, so base.Dispose is called on
                // both the disposing path and the finalizer path.
                if (!disposing)
                    return;
                var summer = SourceSummer;
                if (summer != null)
                {
                    // This destination's handler is detached from the summer before the summer
                    // itself is disposed.
                    summer.DetectedActivity -= SummerDetectedMidiEvent;
                    summer.Dispose();
                }
                SourceSummer = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
