/*
 * Connects a MIDI input port to the input action pipeline. The constructor opens a MidiSignalDest
 * for the port and subscribes to its DetectedMessage event, and each message goes to the base
 * class's ProcessActivity. The host accepts only MidiInputActionEventArgs settings, is routable
 * and exposes the destination through ClosePartition until it is disposed.
 */
using PRIRORA.IOActionManagement;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.UtilsLib;

namespace IOActionManagement
{
    internal sealed class MidiInputActionHost : InputActionHost
    {
        public MidiInputActionHost(int portIndex, InputAction.FireHandler fireHandler) : base(fireHandler)
        {
            // The destination receives portIndex + 1, so port index 0 opens destination 1.
            MidiSignalDest = new MidiSignalDest(portIndex + 1);
            MidiSignalDest.DetectedMessage += OnDetectedMessage;
        }

        public override bool IsRoutable
        {
            get
            {
                return true;
            }
        }

        private MidiSignalDest MidiSignalDest
        {
            get
            {
                return midiSignalDest;
            }
            set
            {
                midiSignalDest = value;
            }
        }

        internal override ITriggerSignalDest ClosePartition
        {
            get
            {
                return MidiSignalDest;
            }
        }

        public override bool ProcessesSettings(InputActionEventArgs actionSettings)
        {
            return actionSettings is MidiInputActionEventArgs;
        }

        private void OnDetectedMessage(object sender, MidiInputEventArgs input)
        {
            ProcessActivity(input);
        }

        /// <summary>
        /// Unsubscribes first so no message arrives during or after disposal, then clears the field
        /// so a repeat call skips cleanup; base.Dispose runs in finally even if the destination's
        /// Dispose throws, and disposing false skips the destination.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                {
                    return;
                }
                var signalDest = MidiSignalDest;
                if (signalDest != null)
                {
                    signalDest.DetectedMessage -= OnDetectedMessage;
                    signalDest.Dispose();
                    MidiSignalDest = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private MidiSignalDest midiSignalDest;
    }
}
