/*
 * Input host that listens on a MIDI signal destination and hands each detected message to the base
 * ProcessActivity. The destination is numbered from one, so index 0 gives 1, and it is exposed as
 * ListConnection. Only MidiInputActionEventArgs settings are accepted. Disposal unsubscribes the
 * handler, disposes the destination and clears the property, and base disposal runs in every case.
 */
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.IOActionManagement
{
    internal sealed class QueueCollectionMemoryResolver : InputActionHost
    {
        public QueueCollectionMemoryResolver(int index, InputAction.FireHandler fireHandler)
            : base(fireHandler)
        {
            MidiSignalDest              = new MidiSignalDest(index + 1);
            MidiSignalDest.DetectedMessage += OnDetectedMessage;
        }

        public override bool IsRoutable
        {
            get { return true; }
        }

        private MidiSignalDest MidiSignalDest { get; set; }

        internal override ITriggerSignalDest ListConnection
        {
            get { return MidiSignalDest; }
        }

        public override bool ProcessesSettings(InputActionEventArgs actionSettings)
        {
            return actionSettings is MidiInputActionEventArgs;
        }

        private void OnDetectedMessage(object sender, MidiIO.MidiInputEventArgs input)
        {
            ProcessActivity(input);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                    return;

                // Clearing the property after disposal makes a repeated Dispose call skip this
                // block.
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

    }
}
