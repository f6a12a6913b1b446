/*
 * Acts as a MIDI source that turns output actions into MIDI input events for whoever subscribes to
 * GeneratedActivity. GenerateOutput raises one event for the action's message, or sixteen when the
 * action asks for all channels. Handlers are added and removed without locks, and disposal drops
 * all of them before the base class disposes.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.MidiIO
{
    public class MidiSelriFen : FixedConfigurationIO, IMidiSource
    {
        public const int ComponentCount = 1; //MIDI signal Nominally 1 component

        public MidiSelriFen(int index)
            : base(index, ComponentCount) { }

        #region General IO Properties
        string IRoutable.RouteName => "Output " + Index;

        RoutingPoint IRoutable.RoutingPoint => RoutingPoint.Source;

        #endregion

        #region IO Signals
        private EventHandler<MidiInputEventArgs> _GeneratedActivity;

        public event EventHandler<MidiInputEventArgs> GeneratedActivity
        {
            // Compare-and-swap loop: the combined delegate is stored only if the field still holds
            // the value it was built from; otherwise the loop retries with the value
            // CompareExchange returned.
            add { EventHandler<MidiInputEventArgs> a = _GeneratedActivity; EventHandler<MidiInputEventArgs> b; do { b = a; EventHandler<MidiInputEventArgs> c = (EventHandler<MidiInputEventArgs>)Delegate.Combine(b, value); a = System.Threading.Interlocked.CompareExchange(ref _GeneratedActivity, c, b); } while ((object)a != (object)b); }
            remove { EventHandler<MidiInputEventArgs> a = _GeneratedActivity; EventHandler<MidiInputEventArgs> b; do { b = a; EventHandler<MidiInputEventArgs> c = (EventHandler<MidiInputEventArgs>)Delegate.Remove(b, value); a = System.Threading.Interlocked.CompareExchange(ref _GeneratedActivity, c, b); } while ((object)a != (object)b); }
        }

        private void OnGeneratedActivity(MidiInputEventArgs midiEventArgs)
        {
            EventHandler<MidiInputEventArgs> gen = _GeneratedActivity;
            if (gen == null) return;
            gen(this, midiEventArgs);
        }

        public void GenerateOutput(MidiOutputActionEventArgs midiOutputActionSettings)
        {
            MidiMessage tempMessage = midiOutputActionSettings.Message;
            // Channels 0 to 15 get one event each, in ascending order, and the byte counter stops
            // at 16, so the loop cannot wrap. Each clone is made from the previous pass's clone,
            // not from the original message.
            if (midiOutputActionSettings.SendToAllChannels)
            {
                for (byte channel = 0; channel <= 15; channel++)
                {
                    tempMessage = tempMessage.CloneOnChannel(channel);
                    OnGeneratedActivity(new MidiInputEventArgs(tempMessage)); //the Midi message is repopulated to all channels
                }
            }
            else OnGeneratedActivity(new MidiInputEventArgs(tempMessage));

        }
        #endregion

        #region IDisposable support

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Clearing the field drops every subscriber at once, so events raised after
                    // disposal reach no handler.
                    this._GeneratedActivity = null;
                }

            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion
    }
}
