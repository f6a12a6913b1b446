/*
 * Input host for MIDI settings that owns a MidiSignalDest for its port and forwards each
 * DetectedMessage event to the base ProcessActivity. It accepts only MidiInputActionEventArgs, is
 * routable and exposes the destination as ShowActivator. Dispose detaches the handler before
 * disposing the destination, then clears the field.
 */
using System;
using PRIRORA.IOActionManagement;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal sealed class MidiInputActionHost : InputActionHost
    {
        private MidiSignalDest midiSignalDest;

        public MidiInputActionHost(int portIndex, InputAction.FireHandler fireHandler) : base(fireHandler)
        {
            // Passes portIndex + 1, so port index 0 is given as 1.
            this.MidiSignalDest = new MidiSignalDest(portIndex + 1);
            this.MidiSignalDest.DetectedMessage += new EventHandler<MidiInputEventArgs>(this.OnDetectedMessage);
        }

        public override bool IsRoutable => true;

        private MidiSignalDest MidiSignalDest
        {
            get => this.midiSignalDest;
            set => this.midiSignalDest = value;
        }

        internal override ITriggerSignalDest ShowActivator => (ITriggerSignalDest)this.MidiSignalDest;

        public override bool ProcessesSettings(InputActionEventArgs actionSettings) => actionSettings is MidiInputActionEventArgs;

        private void OnDetectedMessage(object sender, MidiInputEventArgs input) => this.ProcessActivity(input);

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                    return;
                MidiSignalDest signalDest = this.MidiSignalDest;
                if (signalDest != null)
                {
                    // Unsubscribing first keeps messages raised during or after disposal from
                    // reaching this host.
                    signalDest.DetectedMessage -= new EventHandler<MidiInputEventArgs>(this.OnDetectedMessage);
                    ((FixedConfigurationIO)signalDest).Dispose();
                    this.MidiSignalDest = (MidiSignalDest)null;
                }
            }
            finally
            {
                // Runs even when disposing is false or the cleanup throws, so the base cleanup
                // always happens.
                base.Dispose(disposing);
            }
        }
    }
}
